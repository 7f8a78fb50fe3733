using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Paramètres d'affichage du HUD : échelle de la mini-carte, inversion de la mini-carte et échelle globale.
    /// </summary>
    public readonly record struct HudSettings(double MinimapScale, bool FlipMiniMap, double GlobalScale = 0);

    /// <summary>
    /// Géométrie de la mini-carte.
    /// </summary>
    [SuppressMessage("Design", "MA0108:Add a 'Deconstruct' method to record", Justification = "Record positionnel : le Deconstruct auto-généré couvre déjà les 4 composants, l'écrire à la main dupliquerait le code.")]
    public readonly record struct MinimapGeometry(double Size, double Left, double Top, bool IsCalibrated)
    {
        // Zone cadre de la mini-carte ; FrameSize reste 0 tant qu'aucune mesure n'est disponible.
        public double FrameSize { get; init; }
        public double FrameLeft { get; init; }
        public double FrameTop { get; init; }

        // Géométrie de la zone cadre, ou la géométrie elle-même si aucune mesure n'est disponible.
        public MinimapGeometry FrameZone => FrameSize > 0 ? new MinimapGeometry(FrameSize, FrameLeft, FrameTop, IsCalibrated) : this;

        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append(CultureInfo.InvariantCulture, $"Size = {Size}, Left = {Left}, Top = {Top}, IsCalibrated = {IsCalibrated}, ");
            builder.Append(CultureInfo.InvariantCulture, $"FrameSize = {FrameSize}, FrameLeft = {FrameLeft}, FrameTop = {FrameTop}");
            return true;
        }

        /// <summary>Valeur par défaut « non calibrée » (0,0,0,false)</summary>
        public static MinimapGeometry Unknown => default;

        /// <summary>True si la géométrie est exploitable (Size > 0)</summary>
        public bool IsKnown => Size > 0;

        /// <summary>Copie décalée de (dx, dy). <c>FrameSize</c> est conservé tel quel.</summary>
        public MinimapGeometry Offset(double dx, double dy)
        {
            return this with
            {
                Left = Left + dx,
                Top = Top + dy,
                FrameLeft = FrameLeft + dx,
                FrameTop = FrameTop + dy,
            };
        }

        /// <summary>True si le point (x, y) appartient au carré de la minimap.</summary>
        public bool Contains(double x, double y)
        {
            if (double.IsNaN(Size) || double.IsNaN(Left) || double.IsNaN(Top))
                return false;
            if (Size <= 0)
                return false;
            return x >= Left && x < Left + Size && y >= Top && y < Top + Size;
        }
    }

    /// <summary>
    /// Géométrie de la zone de jeu League of Legends détectée en coordonnées PHYSIQUES (pixels).
    /// Comprend la position (Left, Top), les dimensions (Width, Height) et le facteur d'échelle de l'écran.
    /// </summary>
    [SuppressMessage("Design", "MA0108:Add a 'Deconstruct' method to record", Justification = "Record positionnel : le Deconstruct auto-généré couvre déjà les 6 composants, l'écrire à la main dupliquerait le code.")]
    public readonly record struct GameArea(int Left, int Top, int Width, int Height, double DpiX, double DpiY)
    {
        /// <summary>Largeur en DIP (Device Independent Pixels)</summary>
        public int WidthDip => (int)Math.Round(Width / (DpiX > 0 ? DpiX : 1.0));

        /// <summary>Hauteur en DIP (Device Independent Pixels)</summary>
        public int HeightDip => (int)Math.Round(Height / (DpiY > 0 ? DpiY : 1.0));
    }
}

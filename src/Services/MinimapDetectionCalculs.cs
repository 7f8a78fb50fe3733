namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Carré candidat (minimap) dans l'espace de l'analyse (réduite), avant repassage
/// en coordonnées de capture. <c>Side &gt; 0</c> ; le candidat est toujours carré.
/// </summary>
public readonly record struct MinimapCandidate(int Left, int Top, int Side);

/// <summary>
/// Compteur de contours examinés par <c>DetectSquare</c>, répartis par raison de
/// rejet. Sert à l'affichage de la raison du dernier refus.
/// </summary>
/// <param name="Examines">Nombre total de contours passés en revue.</param>
/// <param name="NonAncre">Contours dont aucun sommet n'est dans le coin visé.</param>
/// <param name="PasCarre">Contours moins larges que hauts (pas un carré).</param>
/// <param name="TropPetit">En dessous de la borne calculée depuis la fenêtre.</param>
/// <param name="TropGrand">Au-dessus de la borne calculée depuis la fenêtre.</param>
/// <param name="CotePlusProche">Hauteur (px d'analyse) du plus haut contour ancré rejeté sur la seule taille ; 0 = aucun.</param>
/// <param name="HauteurEcran">Hauteur d'écran (px) servant aux bornes de plausibilité.</param>
/// <param name="Retenus">Nombre de contours ancrés retenus.</param>
/// <param name="CoteRetenu">Hauteur du contour retenu avant recalage.</param>
public readonly record struct SquareRejections(
    int Examines, int NonAncre, int PasCarre, int TropPetit, int TropGrand,
    int CotePlusProche, int HauteurEcran, int Retenus, int CoteRetenu)
{
    /// <summary>
    /// Hauteur du contour ancré plus haut que large sur lequel le cadre a été
    /// repêché ; 0 = aucun repêchage.
    /// </summary>
    public int HauteurRepechee { get; init; }

    /// <summary>Résumé humain de la répartition, pour le statut d'affichage.</summary>
    public string Resume()
    {
        string retenu = Retenus > 0
            ? $"{Retenus} contour(s) ANCRÉ(S) retenu(s), hauteur du contour avant recalage = {CoteRetenu} px"
            : HauteurRepechee > 0
                ? "aucun contour carré retenu, cadre REPÊCHÉ sur un contour ancré plus haut que large " +
                  $"(hauteur du contour avant recalage = {HauteurRepechee} px)"
                : "AUCUN contour ancré retenu";
        string cote = CotePlusProche > 0 && HauteurEcran > 0
            ? $", plus haut contour ancré rejeté sur la SEULE taille = {CotePlusProche} px " +
              $"(bornes plausibles [{(int)(MinimapGeometryService.MinPlausibleSizeRatio * HauteurEcran)}-{(int)(0.5 * HauteurEcran)}] px)"
            : "";
        return $"{retenu} ; {Examines} contours examinés — non ancrés au coin={NonAncre}, " +
               $"moins larges que hauts={PasCarre}, trop petits={TropPetit}, trop grands={TropGrand}{cote}";
    }
}

/// <summary>
/// Référence de diagnostic, en px d'ÉCRAN : valeur résolue au cadre, ses données
/// d'entrée et sa source, ou 0 × 0 si rien n'est résolu.
/// </summary>
public readonly record struct DiagnosticReference(
    int Left, int Top, int Side, string Source);

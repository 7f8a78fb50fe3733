/*
 * A XAML markup extension turns a dotted translation path into a one-way binding on Loc.I, so the
 * displayed text follows whatever Loc.I exposes under T. Resolve walks the public instance
 * properties of Dict one segment at a time and returns the last property found, or null. Validate
 * builds on Resolve and throws unless the path ends on a string property, which is a leaf of the
 * tree.
 */
using System;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace Logiciel_Assistant_LOL.I18n
{
    [MarkupExtensionReturnType(typeof(object))]
    public sealed class TrExtension : MarkupExtension
    {
        public string Path { get; set; } = string.Empty;

        public TrExtension() { }
        public TrExtension(string path) => Path = path;

        /// <summary>
        /// The binding path is Path prefixed with "T.": for example, Path "A.B" binds to "T.A.B" on
        /// Loc.I.
        /// </summary>
        public override object? ProvideValue(IServiceProvider serviceProvider) =>
            new Binding("T." + Path) { Source = Loc.I, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);

        public static PropertyInfo? Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            var type = typeof(Dict);
            PropertyInfo? last = null;
            // For "A.B", A is looked up on Dict, then B on A's property type; an empty or unknown
            // segment, as in "A..B", makes GetProperty return null, so the whole result is null.
            foreach (var seg in path.Split('.'))
            {
                last = type.GetProperty(seg, BindingFlags.Instance | BindingFlags.Public);
                if (last == null) return null;
                type = last.PropertyType;
            }
            return last;
        }

        private static void Validate(string path)
        {
            var p = Resolve(path);
            if (p == null)
                throw new ArgumentException($"{{loc:Tr {path}}} — chemin introuvable sur Dict. " +
                                            "Vérifie l'orthographe, ou la zone n'est peut-être pas encore remplie (voir I18n/Dict.cs).");
            // A path that resolves to an intermediate node, whose type is not string, is rejected
            // here.
            if (p.PropertyType != typeof(string))
                throw new ArgumentException($"{{loc:Tr {path}}} — désigne un {p.PropertyType.Name}, pas une chaîne. " +
                                            "Un chemin de traduction doit pointer une feuille de l'arbre.");
        }
    }
}

using System;
using System.IO;

namespace Logiciel_Assistant_LOL.Services
{
    /// <summary>
    /// Journal des mises à jour : %AppData%\WyrmForge\update.log, rotation simple à 256 Ko
    /// (vers update.old.log). Doit suffire à diagnostiquer un échec de mise à jour en relisant
    /// le fichier, sans les logs de l'application.
    /// </summary>
    internal static class UpdateLog
    {
        private const long MaxBytes = 256 * 1024;

        internal static void Write(string step, string message)
        {
            try
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WyrmForge");
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, "update.log");
                var info = new FileInfo(path);
                if (info.Exists && info.Length > MaxBytes)
                {
                    info.MoveTo(Path.Combine(dir, "update.old.log"), overwrite: true);
                }
                File.AppendAllText(path, $"{DateTime.Now:O} [{step}] {message}\n");
            }
            catch
            {
            }
        }
    }
}

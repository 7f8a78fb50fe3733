using System;
using System.Windows;
using Velopack;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                VelopackApp.Build()
                    .SetAutoApplyOnStartup(UpdateService.AutoApplyAllowedAtLaunch())
                    .Run();
            }
            catch (Exception ex)
            {
                App.LogError("VelopackApp.Run", ex);
            }

            // Configuration chargée avant la création de l'App.
            AppConfig.Load();

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

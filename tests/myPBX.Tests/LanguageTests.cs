/*
 * The test selects each listed language in the settings dialog and checks that the dialog retitles
 * and relabels itself at once. It then checks that Cancel disposes the dialog and returns the
 * resources to the stored language. The stored language value is forced to "en" for the run and
 * then put back, or deleted if it was absent. The dialog's private controls are read by reflection
 * inside a single Ui.Run lambda.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using myPBXwrap;
using Xunit;

namespace myPBX.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// Entries are "code=title" pairs split on spaces, so no title may contain a space. Each
        /// title is the dialog caption expected for that language code.
        /// </summary>
        const string Titles = "cs=Nastavení da=Indstillinger de=Einstellungen et=Sätted es=Configuración fr=Paramètres " +
            "hr=Postavke it=Impostazioni lv=Iestatījumi hu=Beállítások nl=Instellingen no=Innstillinger pl=Ustawienia " +
            "pt=Definições ru=Настройки si=Nastavitve fi=Asetukset sv=Inställningar th=การตั้งค่า";

        [Fact]
        public void PickedLanguageRelabelsDialogAndCancelRestoresStored()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\pelvovo\myPBX"))
            {
                object stored = key.GetValue("language");
                // "en" is the stored language that Cancel must restore, checked below as the
                // English "Settings" title.
                key.SetValue("language", "en");
                try
                {
                    Ui.Run(() =>
                    {
                        var app = new myPBXWrapperApplication();
                        try
                        {
                            var dlg = new Config(app);
                            dlg.Show();
                            app.configDialog = dlg;
                            T Field<T>(string name) => (T)typeof(Config).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                            var combo = Field<ComboBox>("LanguageCombo");
                            var tab = Field<TabPage>("tabPageExternalApplication");
                            foreach (string pair in Titles.Split(' '))
                            {
                                string code = pair.Split('=')[0];
                                // Selecting a language by its ShortName must retitle the dialog
                                // immediately, without OK.
                                combo.SelectedItem = combo.Items.Cast<Language>().First(l => l.ShortName == code);
                                Assert.Equal(pair, code + "=" + dlg.Text);
                                // The external-application tab must be translated as well, so its
                                // label differs from the English text.
                                Assert.NotEqual(code + "=External application", code + "=" + tab.Text);
                            }
                            // Cancel must both dispose the dialog and set the shared resources
                            // back to the stored English.
                            Field<Button>("CancelBtn").PerformClick();
                            Assert.Equal("Settings", myPBXwrap.lang.Resources.cfgTitle);
                            Assert.True(dlg.IsDisposed);
                        }
                        finally
                        {
                            app.Close();
                        }
                    });
                }
                finally
                {
                    // The language value is restored, or deleted if it did not exist before the
                    // test.
                    if (stored == null)
                        key.DeleteValue("language", false);
                    else
                        key.SetValue("language", stored);
                }
            }
        }
    }
}

/*
 * Checks the working folder for the files the front-end and the game need, shows a message box for
 * each missing one, and tries to restore temple.dll. The front-end's own .tfm file must exist
 * first, or the program stops before any other check. To restore temple.dll, it reads a module
 * name from TFE-X.ini and extracts temple.dll from that module's .tfm archive into the
 * executable's folder. If that fails, it copies tfe-x.tfd instead. A single flag records whether
 * any check failed, and the all-clear message appears only when none did.
 */
using System;
using System.Windows.Forms;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TFE_X_repair
{
    class Program
    {
        static void Main(string[] args)
        {
            // Set by every failed check, including when temple.dll is later restored, so the
            // closing all-clear message is skipped whenever any problem was reported.
            bool ProgramsMissing = false;

            // check for TFE-X file first
            if (!File.Exists("Temple of Elemental Evil.tfm"))
            {
                MessageBox.Show("ToEE Front-End X is not installed, please install the front-end first.", "TFE-X Repair Kit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!File.Exists("ToEE.exe"))
            {
                ProgramsMissing = true;
                MessageBox.Show("TOEE.EXE was not found! Please make sure your ToEE executable was not accidentally removed or quarantined by an anti-virus package. Restore your TOEE.EXE file and then launch the repair kit again.", "TFE-X Repair Kit: Problem Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (!File.Exists("tio.dll"))
            {
                ProgramsMissing = true;
                MessageBox.Show("TIO.DLL was not found! Please make sure that TIO.DLL was not accidentally removed or quarantined by an anti-virus package. Restore your TIO.DLL file and then launch the repair kit again.", "TFE-X Repair Kit: Problem Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (!File.Exists("temple.dll"))
            {
                ProgramsMissing = true;
                string ModuleName = "";
                try
                {
                    StreamReader SR = new StreamReader("TFE-X.ini");
                    // Skips eleven lines so the next ReadLine returns the twelfth, which is taken
                    // as the module name. If the file has eleven lines or fewer, ReadLine returns
                    // null, and appending the extension leaves the name as just ".tfm".
                    for (int i = 0; i < 11; i++)
                    {
                        SR.ReadLine();
                    }
                    ModuleName = SR.ReadLine();
                    SR.Close();
                }
                catch (Exception)
                {
                    MessageBox.Show("TFE-X.INI is corrupt! Unable to restore your ToEE Front-End X installation. You may have to reinstall the game.", "TFE-X Repair Kit: Problem Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                ModuleName += ".tfm";
                if (File.Exists(ModuleName))
                {
                    FastZip Unzipper = new FastZip();
                    // The .tfm file is opened as a zip archive. Only entries whose names match the
                    // "temple.dll" filter are extracted, any existing file is overwritten, and the
                    // stored timestamps are restored.
                    Unzipper.ExtractZip(ModuleName, Path.GetDirectoryName(Application.ExecutablePath), FastZip.Overwrite.Always, null, "temple.dll", "", true);
                    if (!File.Exists("temple.dll") && File.Exists("tfe-x.tfd"))
                    {
                        File.Copy("tfe-x.tfd", "temple.dll", true);
                    }


                    // Checked again after both the extraction and the fallback copy, so this test
                    // decides which of the two outcomes is reported.
                    if (File.Exists("temple.dll"))
                    {
                        MessageBox.Show("Your TEMPLE.DLL file was missing, but the Repair Kit has successfully restored it.", "TFE-X Repair Kit: Problem Found And Solved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("Your TEMPLE.DLL file is missing and there is no known backup source to restore it from. It might be possible that some other process, such as an active anti-virus, has not allowed ToEE Front-End X to create backup locations for the TEMPLE.DLL file. You may have to reinstall the game.", "TFE-X Repair Kit: Problem Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("Module package file " + ModuleName + " was not found! Please reinstall the module files for the module " + Path.GetFileNameWithoutExtension(ModuleName) + " from the downloaded archive, then try running the repair kit again.", "TFE-X Repair Kit: Problem Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }


            if (!ProgramsMissing)
            {
                MessageBox.Show("No known problems were found with your TFE-X installation.", "TFE-X Repair Kit", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}

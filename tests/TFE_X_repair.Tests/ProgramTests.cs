/*
 * End-to-end tests that build a throwaway game folder under the temp directory, copy in the built
 * kit executable and every DLL from the test output, and launch the kit under mono. While it runs,
 * Run polls xdotool for windows named after the kit, records each new window's title once and
 * sends Return to every match, so the kit's message boxes are dismissed in order. Each case then
 * checks the joined titles, what temple.dll contains, and that other.txt is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace TFE_X_repair.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The titles nest: Solved extends Found, which extends Kit. Expected titles are joined
        /// with "|", so "Found|Found" means two boxes appeared.
        /// </summary>
        const string Kit = "TFE-X Repair Kit", Found = Kit + ": Problem Found", Solved = Found + " And Solved";
        const string Base = "Temple of Elemental Evil.tfm,ToEE.exe,tio.dll";

        // Lays out a game folder (each file holds its own name, TFE-X.ini names module Mod on line 12,
        // Mod.tfm packs the given entries), runs the kit there as a player does and answers its boxes.
        [Theory]
        [InlineData("", null, Kit, null)]
        [InlineData(Base + ",temple.dll", null, Kit, "temple.dll")]
        [InlineData("Temple of Elemental Evil.tfm,temple.dll", null, Found + "|" + Found, "temple.dll")]
        [InlineData(Base + ",TFE-X.ini", "temple.dll,other.txt", Solved, "packed")]
        [InlineData(Base + ",TFE-X.ini,tfe-x.tfd", "other.txt", Solved, "tfe-x.tfd")]
        [InlineData(Base + ",TFE-X.ini", "other.txt", Found, null)]
        [InlineData(Base, null, Found, null)]
        [InlineData(Base + ",TFE-X.ini", null, Found, null)]
        public void ReportsAndRestores(string Files, string Packed, string Titles, string Temple)
        {
            // A random name gives each case its own folder.
            string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Dir);
            // The kit runs from Dir, so its dependency DLLs are placed beside it.
            foreach (string F in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(F, Path.Combine(Dir, Path.GetFileName(F)));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TFE_X_repair.exe"), Path.Combine(Dir, "TFE_X_repair.exe"));
            foreach (string F in Files.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Loose files hold their own name, so an expected Temple of "temple.dll" means the
                // loose file was left as written.
                File.WriteAllText(Path.Combine(Dir, F), F == "TFE-X.ini" ? new string('\n', 11) + "Mod" : F);
            }
            if (Packed != null)
            {
                // Every entry holds the six ASCII bytes "packed", so an expected Temple of
                // "packed" means temple.dll came out of Mod.tfm.
                using (ZipOutputStream Zip = new ZipOutputStream(File.Create(Path.Combine(Dir, "Mod.tfm"))))
                {
                    foreach (string E in Packed.Split(','))
                    {
                        Zip.PutNextEntry(new ZipEntry(E));
                        Zip.Write(Encoding.ASCII.GetBytes("packed"), 0, 6);
                    }
                }
            }

            Assert.Equal(Titles, string.Join("|", Run(Dir)));
            string TempleDll = Path.Combine(Dir, "temple.dll");
            // A null Temple expects temple.dll to be absent.
            Assert.Equal(Temple, File.Exists(TempleDll) ? File.ReadAllText(TempleDll) : null);
            Assert.False(File.Exists(Path.Combine(Dir, "other.txt")));
        }

        // Starts mono TFE_X_repair.exe in Dir; records each new message box's title and keeps pressing Return until it exits.
        static List<string> Run(string Dir)
        {
            List<string> Titles = new List<string>(), Seen = new List<string>();
            Process P = Process.Start(new ProcessStartInfo("mono", "TFE_X_repair.exe") { WorkingDirectory = Dir, UseShellExecute = false });
            // This polls at most 100 times for 300 ms each, about 30 seconds; the assertion below
            // fails if the kit is still running.
            for (int i = 0; i < 100 && !P.WaitForExit(300); i++)
            {
                // xdotool prints one window id per line.
                foreach (string W in Xdotool("search --name \"TFE-X Repair Kit\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!Seen.Contains(W))
                    {
                        Seen.Add(W);
                        Titles.Add(Xdotool("getwindowname " + W).Trim());
                    }
                    // Return goes to every matching window on each round, not only new ones, so a
                    // box still open is pressed again.
                    Xdotool("key --window " + W + " Return");
                }
            }
            Assert.True(P.HasExited);
            return Titles;
        }

        static string Xdotool(string Args)
        {
            Process P = Process.Start(new ProcessStartInfo("xdotool", Args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Reading the output to the end before WaitForExit keeps a full pipe from blocking the
            // child process.
            string Output = P.StandardOutput.ReadToEnd();
            P.WaitForExit();
            return Output;
        }
    }
}

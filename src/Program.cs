/*
 * Keeps one instance of the tray application running by using a system-wide global atom as a
 * marker: Main returns 1 if the atom exists, otherwise adds it, runs Form1 and deletes the atom on
 * exit.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GMTray {
    static class Program {
        public const string sApplicationID =
          "{AB06D58A-42D9-41f1-9023-94371AB43FBF}";

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern ushort GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern ushort GlobalDeleteAtom(ushort atom);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern ushort GlobalFindAtom(string lpString);

        [STAThread]
        static int Main() {
            bool IRunOk = false;

            try {
                ushort uniqueVal = GlobalFindAtom(Program.sApplicationID);
                if (uniqueVal > 0) {
                    return 1;
                }

                GlobalAddAtom(Program.sApplicationID);
                // Set only after the atom is added, so the finally block deletes it only in the
                // instance that created it.
                IRunOk = true;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            finally {
                if (IRunOk) {
                    // Looked up again because the value returned by GlobalAddAtom was not kept.
                    ushort uniqueVal = GlobalFindAtom(Program.sApplicationID);
                    GlobalDeleteAtom(uniqueVal);
                }
            }

            return 0;
        }
    }
}

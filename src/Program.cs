/*
 * Starts the program: it picks the folder to open, builds a window with a drive tree beside a file
 * list, and links the two panes. A path that cannot be opened is reported on standard error, and
 * the desktop is shown instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SeldaVio.MEX.Explorer;

namespace SeldaVio.MEX
{
    internal static class Program
    {
        /// <summary>
        /// Opens the window on the folder given as the first argument, or on the desktop.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The desktop is the default and stays in place when there is no argument or when
            // parsing fails.
            ExplorerFolder folder = ExplorerFolder.FromDesktop(IntPtr.Zero);
            if (args.Length > 0)
            {
                try
                {
                    folder = ExplorerFolder.FromParsingDisplayName(IntPtr.Zero, args[0]);
                }
                catch (Exception e)
                {
                    // The failure is only reported; start-up goes on with the desktop.
                    Console.Error.WriteLine("MEX: cannot open \"" + args[0] + "\" (" + e.Message + "); showing the desktop.");
                }
            }

            Form form = new Form();
            form.Text = "MEX";
            form.Size = new Size(900, 600);
            FileExplorer fileExplorer = new FileExplorer();
            fileExplorer.Dock = DockStyle.Fill;
            DriveExplorer driveExplorer = new DriveExplorer();
            driveExplorer.Dock = DockStyle.Left;
            driveExplorer.Width = 250;
            // Docking is laid out from the back of the z-order, so the tree, added last, claims
            // its left strip first and the list fills the rest.
            form.Controls.Add(fileExplorer);
            form.Controls.Add(driveExplorer);
            ExplorerSync.Sync(fileExplorer, driveExplorer);
            // The folder is set on Load, after the panes are linked, so the tree follows the
            // list's first folder.
            form.Load += delegate { fileExplorer.CurFolder = folder; };
            Application.Run(form);
        }
    }
}

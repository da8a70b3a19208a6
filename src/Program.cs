/*
 * Runs the DlgChangeSQLAuth dialog with visual styles on, in a single-threaded apartment, until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Cobra.ChangeSQLAuthentication
{
  internal static class Program
  {
    /// <summary>
    /// Starts the wizard.
    /// </summary>
    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.Run(new DlgChangeSQLAuth());
    }
  }
}

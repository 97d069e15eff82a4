/*
 * Starts the desktop application: it parses optional autorun arguments, runs a startup form over
 * the configuration and device-type loading stages, adjusts the loaded settings, then runs the
 * main form. If the main form throws, the error goes to the database worker when one exists. In an
 * interactive run the user may then reset stored form settings and start the main form again.
 * Settings are saved only after an interactive run. Arguments that fail to parse end the program
 * after a single message box.
 */
using System;
using System.Windows.Forms;
using SWL2.SceneStages;
using SWL2;
using GALDELIX.AccessControl;
using GALDELIX.DataIO;
using System.Reflection;

namespace VK_ZALLAZO_Ver8
{
  static class Program
  {
    internal static readonly string S_MySoftwareGuidStr = null;
    /// <summary>
    /// Computed once from S_MySoftwareGuidStr with dashes removed and letters uppercased; it is
    /// null while that string is null or empty, as it is here. The config stage and settings saving
    /// both receive it.
    /// </summary>
    static readonly string S_SwSubTypeUIdStr = string.IsNullOrEmpty(S_MySoftwareGuidStr) ? null : S_MySoftwareGuidStr.Replace("-", string.Empty).ToUpper();

    /// <summary>
    /// Given to settings saving as the previous hash; nothing in this class assigns it, so it stays
    /// null.
    /// </summary>
    static string S_CurStoredSettingsHash_Old = null;

    /// <summary>
    /// The autorun parameters from the command line, or null for an interactive run;
    /// isParamsNormal is false when four arguments are given and one of them does not parse.
    /// </summary>
    internal static FormMain.FormAutoRunParams S_ParseAutoRunArgs(string[] args, out bool isParamsNormal)
    {
      isParamsNormal = true;
      FormMain.FormAutoRunParams faRunPas = null;
      // With fewer than four arguments the run is interactive: the result is null and
      // isParamsNormal stays true. Any arguments past the fourth are ignored.
      if (args.Length >= 4)
      {
        string fPath = null;
        ulong startAddress = 0;
        ushort exportFileFormat = 0;
        ushort plotOrTable = 0;

        // The && chain stops at the first failed parse, and no params object is built. Note the
        // order: args[2] fills plotOrTable and args[3] fills exportFileFormat, while the
        // constructor takes exportFileFormat first. Example: "a.bin 16 1 3" gives startAddress 16,
        // plotOrTable 1 and exportFileFormat 3.
        isParamsNormal = !string.IsNullOrEmpty(args[0]) &&
                      ulong.TryParse(args[1], out startAddress) &&
                      ushort.TryParse(args[2], out plotOrTable) &&
                      ushort.TryParse(args[3], out exportFileFormat);

        if (isParamsNormal)
        {
          fPath = args[0];
          faRunPas = new FormMain.FormAutoRunParams(fPath, startAddress, exportFileFormat, plotOrTable);
        }
      }
      return faRunPas;
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      string appName = "XG Viewer";
      bool isParamsNormal;
      FormMain.FormAutoRunParams faRunPas = S_ParseAutoRunArgs(args, out isParamsNormal);

      if (isParamsNormal)
      {
        ASceneStage scDb = null;
        DBWorker_SQLite dbWorker = null;
        ASceneStage[] slst = null;
        SolveNoSplashScreen sp = null;
        SceneStage_LoadDBWorker scDbw = null;

        try
        {
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          string softwareVerionStr = appName + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
          string msgToUserStr = null;

          SceneStage_LoadConfig scCfg = new SceneStage_LoadConfig(S_SwSubTypeUIdStr);
          SceneStage_LoadDevTypes scDt = new SceneStage_LoadDevTypes(scCfg, null, AvailableDevicesFamiliesEnum.Group_ALL, true);
          const AvailableDevicesFamiliesEnum availableDevs = AvailableDevicesFamiliesEnum.Group_ALL;

          // scDb and scDbw are still null here, so only scCfg and scDt are live entries among the
          // four slots. The last argument is 500 for an autorun and 2000 otherwise.
          slst = new ASceneStage[] { scDb, scCfg, scDbw, scDt };
          sp = new SolveNoSplashScreen(4, softwareVerionStr, slst, faRunPas != null ? 500 : 2000);

          // Blocks until this form closes; the stage results, such as scCfg.SWSettings, are read
          // only afterwards.
          Application.Run(sp);

          sp.Dispose();

          JalvoZaSettings softSettings = scCfg.SWSettings;
          if (softSettings == null)
            softSettings = new JalvoZaSettings();
          else if (softSettings.UsedDevicesFamily == 0)
            softSettings.UsedDevicesFamily = availableDevs;
          // These three values are forced on every run, whatever the loaded settings held.
          softSettings.ShowSelectApplicableDialog = false;
          softSettings.UsedDevicesFamily = availableDevs;
          softSettings.LastApplicable = SoftwareApplicationEnum.CommercialUser;

          UserInfo curUser = null;
          msgToUserStr = null;
          bool fNorm = true;
          if (dbWorker != null)
          {
            dbWorker.AddSystemEvent(Events_SystemActionCode.SWLoading_End);
            if (dbWorker.IsOpened)
            {
              dbWorker.AddSystemEvent(Events_SystemActionCode.SWLoading_Start);
              if (string.IsNullOrEmpty(msgToUserStr))
              {
                string tempUserStr = dbWorker.GetAutologinNameFromDb(out msgToUserStr);
                curUser = dbWorker.LoginUser(tempUserStr, null, out msgToUserStr);
                if (curUser == null && !string.IsNullOrEmpty(msgToUserStr))
                {
                  fNorm = false;
                  msgToUserStr = "Вход в систему не выполнен";
                }
              }
            }
          }

          if (!string.IsNullOrEmpty(msgToUserStr))
          {
            MessageBox.Show(msgToUserStr, "Ошибка при работе с БД");
            fNorm = false;
          }

          FormMain frmM = null;
          // The main form runs once. It runs again only after an exception the user answered with
          // Retry. fNorm is cleared at the top, so a normal close ends the loop.
          while (fNorm)
          {
            fNorm = false;
            msgToUserStr = null;
            frmM = new FormMain(dbWorker, appName, softSettings, faRunPas, scDt.SupportedSlaveDevices, null);
            try
            {
              Application.Run(frmM);
            }
            catch (Exception ex1)
            {
              msgToUserStr = ex1.Message;
            }

            // Если это восстановление после какой-либо ошибки
            if (!string.IsNullOrEmpty(msgToUserStr))
            {
              if (dbWorker != null)
                dbWorker.AddSystemEvent(Events_SystemActionCode.CriticalSystemError, msgToUserStr);
              if (faRunPas == null)
              {
                DialogResult dr = MessageBox.Show(msgToUserStr + ". Сбросить все настройки и повторить запуск?",
                  "Ошибка при запуске/работе программы", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                fNorm = (dr == DialogResult.Retry);
              }
              else
                MessageBox.Show(msgToUserStr,
                  "Ошибка при запуске/работе программы", MessageBoxButtons.OK);

              // Stored form settings are reset before the retry so the next main form starts from
              // defaults.
              if (fNorm)
                GALDELIX.Forms.Properties.Settings.Default.Reset();
            }
          }

          // Autorun runs never write settings back.
          if (faRunPas == null)
            softSettings.SaveToRegistryOrFile(S_SwSubTypeUIdStr, S_CurStoredSettingsHash_Old);

          if (dbWorker != null)
          {
            dbWorker.AddSystemEvent(Events_SystemActionCode.SWWorkDone, null);
            dbWorker.CloseDatabase();
            // Set to null so the finally block does not log a second work-done event or close the
            // database again.
            dbWorker = null;
          }
        }
        catch (Exception ex1)
        {
          MessageBox.Show(ex1.Message + "\r\n" + ex1.StackTrace);
          if (dbWorker != null)
            dbWorker.AddSystemEvent(Events_SystemActionCode.CriticalSystemError, ex1.Message);
        }
        finally
        {
          // Runs on both the normal and the exception path. After a normal finish dbWorker is
          // already null here.
          if (dbWorker != null)
          {
            dbWorker.AddSystemEvent(Events_SystemActionCode.SWWorkDone, null);
            dbWorker.CloseDatabase();
          }
        }
      }
      else
        MessageBox.Show("Неподходящий аргумент");
    }
  }
}

/*
 * Deploys a pending IxroRo update. It defers when the update list cannot be read or when any
 * listed program is running; otherwise it kills the light apps, stops the IxroRo service, runs the
 * staged installer and then starts the service again. Main drives the sequence:
 * GetIxroroExecutables reads the channel-selected update XML through Utils.XMLNodeToObject into
 * the XML classes to get the program names, and DoesServiceExist decides whether the service must
 * be stopped first and installed afterwards. The process list is captured once and reused for both
 * the deferral check and the kills. The return value reports the outcome: 0 success or deferral,
 * 10 installer absent, 20 installer returned non-zero, 30 service start failed, 1 service
 * executable absent.
 */
namespace Ixroro.SVC
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;

    using Ixroro.SVC.XML;


    class Updater
    {
        /// <summary>
        /// Compares ServiceName exactly, case included, against every service returned by
        /// GetServices.
        /// </summary>
        static bool DoesServiceExist(string serviceName)
        {
            return ServiceController.GetServices()
                                    .FirstOrDefault(s => s.ServiceName == serviceName) != null;
        }

        static int Main(string[] args)
        {
            // errcode is the value returned to the caller; exitcode stays at -1 until the
            // installer actually runs, which keeps a missing installer apart from a failing one.
            int errcode = 0;
            int exitcode = -1;

            // Every message goes to both the log file and the console, and AutoFlush writes each
            // one at once, so the log is complete even when the run ends through Environment.Exit
            // or an early return.
            Trace.Listeners.Add(new TextWriterTraceListener(@"c:\euro\Ixroro.SVC.Updater.log"));
            Trace.Listeners.Add(new ConsoleTraceListener());

            Trace.AutoFlush = true;

            Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " **** MISE A JOUR IxroRo EN COURS ****");
            Trace.WriteLine("");

            // One snapshot serves both the running-program check and the kills below, so processes
            // started after this point are not seen.
            Process[] pArray = Process.GetProcesses();

            bool deferUpdate = false;
            // An empty list also results from an unreadable update file, and that case defers the
            // update too.
            List<string> executables = GetIxroroExecutables();

            //Recherche des processes d'exécutables Ixroro
            if (executables.Count > 0)
            {
                foreach (Process p in pArray)
                {
                    // ProcessName carries no .exe extension and both sides are lower-cased, so an
                    // entry "Foo.Bar.exe" in the XML matches a running process named "Foo.Bar".
                    if (executables.Contains(p.ProcessName.ToLower()))
                    {
                        deferUpdate = true;   //Dans ce cas, on ne déploie pas la mise à jour

                        break;
                    }
                }
            }
            else deferUpdate = true; //Si la liste des exécutables comporte moins d'un élément, on ne déploie pas la mise à jour

            if (deferUpdate)
            {
                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " **** DEPLOIEMENT DE LA MISE A JOUR REPORTE ****");

                Trace.Close();

                // Exit(0) ends the process here, so a deferral reports success to the caller.
                Environment.Exit(0);
            }

            //Arrêt des apps Ixroro légères avant de déployer la mise à jour
            Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Arrêt des applications Plateforme, Manager et ModulSauve");

            // These programs are killed rather than waited for; modulsauve is dropped from the
            // executables list so that it is killed here instead of causing a deferral.
            List<string> lightApps = new List<string>(new string[] { "ixroro.wpforme", "ixroro.svc.manager", "modulsauve" });

            foreach (Process p in pArray)
            {
                if (lightApps.Contains(p.ProcessName.ToLower()))
                {
                    Trace.Write("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Arrêt de " + p.ProcessName + "...");

                    p.Kill();
                    // Waiting for exit means the killed program is gone before the service is
                    // stopped and the installer runs.
                    p.WaitForExit();

                    Trace.Write(" Arrêté");

                    Trace.WriteLine("");
                    Trace.WriteLine("");
                }
            }

            // Stays null when the service is not installed, and that null later means the service
            // must be registered after a successful update.
            ServiceController serviceController = null;

            if (DoesServiceExist("IxroRo"))
                serviceController = new ServiceController("IxroRo");
            //Arrêt du service avant de déployer la mise à jour

            if (serviceController == null)
            {
                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Service : NON INSTALLE");
            }
            else
            {
                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Service : " + serviceController.Status.ToString());
                Trace.WriteLine("");

                // Only the running, starting, resuming and paused states need a Stop call; Stopped
                // and StopPending go straight to the wait loop.
                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Running:
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.Paused:
                    case ServiceControllerStatus.PausePending:
                        Trace.Write("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Arrêt du service");

                        serviceController.Stop();
                        break;
                }

                // ServiceController caches Status, so Refresh is needed on each one-second poll
                // for the loop to see the service reach Stopped; this wait has no time limit.
                while (serviceController.Status != ServiceControllerStatus.Stopped)
                {
                    Trace.Write(".");

                    System.Threading.Thread.Sleep(1000);

                    serviceController.Refresh();
                }

                Trace.WriteLine("");
                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Service arrêté");
            }

            Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " **** DEPLOIEMENT DE LA MISE A JOUR ****");

            // The installer runs from the tmp staging folder and is waited for, and its exit code
            // alone decides whether the update counts as installed.
            if (System.IO.File.Exists(@"c:\euro\upg\tmp\99ixroro-svc.exe"))
            {
                // EXECUTE - APPEL DE LA MISE A JOUR
                ProcessStartInfo processStartInfo = new ProcessStartInfo(@"c:\euro\upg\tmp\99ixroro-svc.exe");
                processStartInfo.Arguments = "/S";
                processStartInfo.Verb = "runas";

                Process process = new Process();
                process.StartInfo = processStartInfo;
                process.Start();
                process.WaitForExit();

                exitcode = process.ExitCode;

                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Exit code : " + process.ExitCode);
            }
            else
            {
                errcode = 10;
            }

            // Only a zero exit code leads to the confirmation copy and, for a new install, to
            // service registration; a missing installer leaves exitcode at -1 and skips this step.
            if (exitcode == 0)
            {
                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Copie de la mise à jour pour confirmer son installation.");

                try
                {
                    // Copies the installer out of tmp, overwriting any earlier copy; a copy
                    // failure is only logged and does not change the returned code.
                    System.IO.File.Copy(@"c:\euro\upg\tmp\99ixroro-svc.exe", @"c:\euro\upg\99ixroro-svc.exe", true);
                }
                catch (FileNotFoundException exf)
                {
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Erreur lors de la copie du fichier 99ixroro-svc.exe");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " c:\\euro\\upg\\tmp\\99ixroro-svc.exe est introuvable.");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + exf.Message);
                }
                catch (IOException exf)
                {
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Erreur lors de la copie du fichier 99ixroro-svc.exe");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + exf.Message);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Erreur lors de la copie du fichier 99ixroro-svc.exe");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Une exception non gérée s'est produite.");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + ex.Message);
                }

                //Installation du service
                if (serviceController == null)
                {
                    // The service was absent before the update, so it is registered by running
                    // Ixroro.SVC.exe with -install and waiting for it to finish.
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Installation du service");

                    if (System.IO.File.Exists(@"c:\euro\Ixroro.SVC.exe"))
                    {
                        Process prcInstallService;
                        prcInstallService = new System.Diagnostics.Process();
                        prcInstallService.StartInfo = new System.Diagnostics.ProcessStartInfo(@"c:\euro\Ixroro.SVC.exe", "-install");

                        prcInstallService.Start();
                        prcInstallService.WaitForExit();

                        Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Installé");
                    }
                    else
                    {
                        // Without the service executable there is nothing to start, so Main
                        // returns 1 before the start step.
                        Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Fichier Ixroro.SVC.exe absent");

                        //Arrêt du Updater sans redémarrer le service
                        return 1;
                    }
                }
            }
            else if (errcode == 0)
                errcode = 20; //L'installation a échoué : le service arrêté plus haut est redémarré

            // Starts the service after a successful update, or restarts it after a failed one if
            // it existed before; when it never existed and the update failed, nothing is started.
            if (exitcode == 0 || serviceController != null)
            {
                //Démarrage du service
                try
                {
                    Trace.Write("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Démarrage du service");

                    // A fresh controller is needed because the service may have just been
                    // installed, in which case the earlier controller is null.
                    serviceController = new ServiceController("IxroRo");
                    serviceController.Start();

                    int attente = 0;
                    while (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        // attente counts completed polls: the check made with attente at 60 throws
                        // after 60 one-second sleeps, about a minute, and the general handler
                        // below turns that timeout into code 30.
                        if (attente++ == 60)
                            throw new System.ServiceProcess.TimeoutException("Le service n'a pas démarré en 60 secondes.");
                        Trace.Write(".");

                        System.Threading.Thread.Sleep(1000);

                        serviceController.Refresh();
                    }

                    Trace.WriteLine("");
                    Trace.WriteLine(" Service démarré");
                }
                catch (InvalidOperationException exi)
                {
                    Trace.WriteLine("");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Impossible de démarrer le service.");
                    Trace.WriteLine("Exception : " + exi.Message);
                    // Start raises InvalidOperationException when the service manager cannot start
                    // the service, for example when it is not installed.
                    errcode = 30;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("");
                    Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Exception non gérée lors du démarrage du service.");
                    Trace.WriteLine("Exception : " + ex.Message);
                    errcode = 30;
                }

                Trace.WriteLine("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " **** FIN DE PROCEDURE ****");
            }


            Trace.Close();

            return errcode;
        }

        /// <summary>
        /// Builds the lower-cased, extension-less names of the .exe files listed in the update XML,
        /// leaving out modulsauve; any read or parse error is logged and leaves Logiciels null, so
        /// the list comes back empty.
        /// </summary>
        static List<string> GetIxroroExecutables()
        {
            List<string> executables = new List<string>();

            Updates update = new Updates();

            string chanStr = "";

            // The first line of the channel file becomes a suffix of the XML name, so a line "2"
            // gives update2.xml; with no file, or an empty one where ReadLine returns null, the
            // name is update.xml.
            if (System.IO.File.Exists(@"c:\euro\upg\_svc.chan"))
                using (StreamReader chanFile = new StreamReader(@"c:\euro\upg\_svc.chan"))
                    chanStr = chanFile.ReadLine(); //On attend qu'il n'y ait qu'une ligne

            try
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

                xDoc.Load(@"c:\euro\upg\update" + chanStr + ".xml");

                object objectOut;

                // SelectSingleNode returns null when the root element is not <update>, and
                // XMLNodeToObject then throws into the catch below.
                Utils.XMLNodeToObject(xDoc.SelectSingleNode("/update"), typeof(Updates), out objectOut);

                update = (Updates)objectOut;
            }
            catch
            {
                Trace.Write("" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " Erreur de lecture du fichier update" + chanStr + ".xml");
            }

            if (update == null || update.Logiciels == null || update.Logiciels.Logs == null) return executables;

            foreach (Log log in update.Logiciels.Logs)     //--   LOG   --
            {
                // The extension test is case-sensitive, so a name ending in .EXE is not included,
                // while the modulsauve test ignores case.
                foreach (XML.File file in log.Files.File.Where(f => Path.GetExtension(f.Name) == ".exe"))
                {
                    if (file.Name.ToLower() != "modulsauve.exe")
                        executables.Add(Path.GetFileNameWithoutExtension(file.Name).ToLower());
                }
            }

            return executables;
        }
    }
}

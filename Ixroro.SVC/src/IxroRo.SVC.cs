/*
 * Runs the svc service either under the Service Control Manager or from a console, and installs or
 * removes it on request. Main checks Environment.UserInteractive: with "-install" or "-uninstall"
 * it hands the running assembly to ManagedInstallerClass.InstallHelper and exits. Otherwise a
 * console run goes to RunInteractive and a non-interactive run to ServiceBase.Run. RunInteractive
 * starts each service through its protected OnStart, drives a named-pipe WCF client from a
 * numbered console menu until "0", then calls OnStop. svcInstaller supplies the registration
 * settings that InstallHelper applies.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Reflection;
using System.ComponentModel;
using Ixroro.SVC.WCF;
using System.ServiceModel;
using System.Configuration.Install;
using System.Threading;
using static Ixroro.Configuration.Conf;
using System.Windows.Forms;

namespace Ixroro.SVC
{
    static class Program
    {

        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] 
            { 
               new svc() 
            };

            if (Environment.UserInteractive)
            {
                // With no argument, or one that matches neither case, the switch does nothing and
                // control falls through to the interactive run below.
                if (args.Length!=0)
                {
                    try
                    {
                        switch (args[0])
                        {
                            case "-install":
                                string[] installParams ={ Assembly.GetExecutingAssembly().Location };
                                ManagedInstallerClass.InstallHelper(installParams);
                                return;
                            case "-uninstall":
                                string[] uninstallParams ={ "/u", Assembly.GetExecutingAssembly().Location };
                                ManagedInstallerClass.InstallHelper(uninstallParams);
                                return;

                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when installing or uninstalling fails; the Win32 error inside
                        // the exception decides whether its native code is printed.
                        Console.WriteLine("********** DEBUG **********");
                        if (ex.InnerException is Win32Exception)
                        {
                            Win32Exception mw32ex = ex.InnerException as Win32Exception;
                            switch (mw32ex.NativeErrorCode)
                            {
                                // The two codes handled here print nothing extra, but the outer
                                // exception message is still written after the switch.
                                case 0x431: //Already exists
                                    break;
                                case 0x424: //Doesn't exists
                                    break;
                                default:
                                    Console.WriteLine(mw32ex.NativeErrorCode);
                                    Console.WriteLine(mw32ex.Message);
                                    break;
                            }
                        }
                        Console.WriteLine(ex.Message);
                        Console.WriteLine("********** DEBUG **********");
                        // Returning here keeps a failed install or uninstall from going on to
                        // start the service in the console.
                        return;
                    }
                }
            }

            // Checked again because the argument path above only returns for a recognised switch;
            // every other interactive start arrives here.
            if(Environment.UserInteractive)
                RunInteractive(ServicesToRun);
            else
                ServiceBase.Run(ServicesToRun);
        }

        static void RunInteractive(ServiceBase[] servicesToRun)
        {
            Console.WriteLine("Services running in interactive mode.");
            Console.WriteLine();

            // OnStart is protected on ServiceBase, so it can only be reached through reflection
            // with NonPublic; it gets an empty argument array, as with a start that passes no
            // parameters.
            MethodInfo onStartMethod = typeof(ServiceBase).GetMethod("OnStart",
                BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Starting {0}...", service.ServiceName);
                onStartMethod.Invoke(service, new object[] { new string[] { } });
                Console.Write("Started");
            }
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(
                "Press any key to stop the services and end the process...");

            // CreateChannel builds the proxy without connecting; the named pipe is first used when
            // a menu command calls the service.
            ChannelFactory<IIxroroWCF> myChannelFactory = new ChannelFactory<IIxroroWCF>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/Ixroro/Apps"));
            IIxroroWCF wcfClient = myChannelFactory.CreateChannel();




            // Starts empty so the first pass through the switch matches no command and goes
            // straight to reading input.
            string ligneagerer = "";

            // Each entered line picks a command: "1" lists pending updates, "2" checks a contract,
            // "3" pushes test settings and forces an update; any other text is ignored and another
            // line is read.
            while (ligneagerer!="0")
            {
                switch (ligneagerer)
                {
                    case "1":
                        Dictionary<int, string> pendingUpdates = wcfClient.GetPendingUpdate();
                        // Each pending update is printed as its integer key followed by its text,
                        // e.g. "log 3 => ...".
                        foreach(var item  in  pendingUpdates)
                        {
                            Console.WriteLine("log " + item.Key.ToString() + " => " + item.Value);
                        }
                        break;

                    case "2":
                        // A message box appears only when the call returns true; a false result
                        // shows nothing.
                        if (wcfClient.IsContractValidByLog("jdoe", 2))
                            MessageBox.Show("Valid");
                        break;

                    case "3":
                        cClient c = new cClient();
                        c.Login = "testouille";
                        c.Password = "<password>";

                        wcfClient.SetClientConfiguration(c);

                        // Three users with different DroitLogiciels lists and empty InfoStatus
                        // lists.
                        AutorisationPoste autorisationPoste = new AutorisationPoste()
                        {
                            Users = new Dictionary<string, AutorisationPosteUser>() { 
                                {"jdoe", new AutorisationPosteUser(){DroitLogiciels =new List<int>(){1,5,29}, InfoStatus= new List<int>() }},
                                {"asmith", new AutorisationPosteUser(){DroitLogiciels =new List<int>(){1,29}, InfoStatus= new List<int>() }},
                                {"test", new AutorisationPosteUser(){DroitLogiciels =new List<int>(){5,29}, InfoStatus= new List<int>() }}
                            }
                        };

                        wcfClient.SetAutorisationPoste(autorisationPoste,true);

                        // Runs after the configuration and authorisation calls, so the update is
                        // started with the values just sent.
                        wcfClient.ManualUpdate();
                        break;
                }
                // ReadLine returns null when input is closed, which ends the loop like "0".
                ligneagerer = Console.ReadLine() ?? "0";
            }

            MethodInfo onStopMethod = typeof(ServiceBase).GetMethod("OnStop",
                BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Stopping {0}...", service.ServiceName);
                // OnStop takes no parameters, so null is passed as the argument array.
                onStopMethod.Invoke(service, null);
                Console.WriteLine("Stopped");
            }

            Console.WriteLine("All services stopped.");
            // Keep the console alive for a second to allow the user to see the message.
            Thread.Sleep(1000);
        }


    }

    /// <summary>
    /// RunInstaller(true) is what lets InstallHelper find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class svcInstaller : Installer
    {
        public svcInstaller()
        {
            //Instantiate Installers for process , services
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //Setting Values for service .
            processInstaller.Account = ServiceAccount.LocalSystem;

            serviceInstaller.DisplayName = "IxroRo";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            // The name under which the service is registered; uninstalling removes the service by
            // this same name.
            serviceInstaller.ServiceName = "IxroRo";

            //Setting Values for service .
            serviceInstaller.Description = "Gestionnaire d'applications IxroRo";

            //add installer to collection . Order is not important here .
            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);

        }
    }

}

/*
 * Writes timestamped, tagged lines through System.Diagnostics.Trace. Init should run first to
 * attach a file listener; without it, entries reach only listeners attached elsewhere. Each public
 * method passes a four-character tag to WriteEntry.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Ixroro
{
    public static class Logger
    {
	    public static void Init(string logFileName)
	    {
            FileInfo myLogFile = new FileInfo(logFileName);    
             // Only the directory is checked. Calling Init twice adds a second listener.
             if (Directory.Exists(myLogFile.DirectoryName))
             {
                TextWriterTraceListener myListener = new TextWriterTraceListener(logFileName);
	            Trace.Listeners.Add(myListener);
	            // AutoFlush pushes every entry out immediately.
	            Trace.AutoFlush = true;
             }
             else { throw new Exception("Logger : Le chemin d'accés pour le fichier log : " + logFileName + " est introuvable."); }
        }
	        
	    public static void Info(string module, string msg)
	    {
		    WriteEntry(module, "INFO", msg);
	    }
	
	    public static void Warn(string module, string msg)
	    {
		    WriteEntry(module, "WARN", msg);
	    }
	
	    public static void Debug(string module, string msg)
	    {
		    WriteEntry(module, "DEBG", msg);
	    }
	
	    public static void Error(string module, string msg)
	    {
		    WriteEntry(module, "ERR ", msg);
	    }
	    
	    public static void Error(string module,Exception ex)
	    {
	    	// Only the message is kept; the stack trace and inner exceptions are dropped.
	    	WriteEntry(module, "EXPT", ex.Message);
	    }
	
	    private static void WriteEntry(string module, string type, string msg)
	    {
          
		    // Line shape: "<timestamp> EXPT: [Commune()] message".
		    Trace.WriteLine(
			    string.Format("{0} {1}: [{2}] {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), type, module, msg));
	    }
    }
}

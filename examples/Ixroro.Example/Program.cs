using System;
using System.IO;
using Ixroro.Configuration;
using Ixroro.Formats;
using Ixroro.Number;
using Ixroro.Tools;
using Ixroro.Tools.Recherche;

// Example of the Ixroro library:
//   mono Ixroro.Example.exe PHONE BYTES "SEARCH TEXT" FOLDER BASE32SECRET
// run from a work folder; it zips FOLDER into the file backup\folder.zip and reads c:\euro\client.xml there.
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("Téléphone      : " + Phone.FormatTel(args[0]) + (Phone.CheckFormat(args[0]) ? "" : " (format incorrect)"));
        Console.WriteLine("Taille         : " + Size.GetBytesReadable(long.Parse(args[1])));
        Console.WriteLine("Recherche      : " + StringFormater.Clean(args[2]));
        Backup.Compress(new DirectoryInfo(args[3]), new DirectoryInfo("backup"), "folder.zip",
            (name, percent) => Console.WriteLine("Sauvegarde     : {0} {1:0}%", name, percent));
        var auth = new Authenticator(args[4]);
        Console.WriteLine("Code           : " + auth.GetCode() + " (jusqu'à " + auth.DateExpire + ")");
        var client = new Conf().Client;
        Console.WriteLine("Client         : " + client.Login + " " + client.Collectivite + " " + client.CP + " " + client.Commune + " " + client.Email);
    }
}

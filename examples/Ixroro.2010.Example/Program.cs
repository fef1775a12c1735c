using System;
using Ixroro;
using Ixroro.Configuration;

// Example of the Ixroro library, 2010 edition:
//   http_proxy=http://127.0.0.1:PORT mono Ixroro.2010.Example.exe TEXT PASSWORD
// run from a work folder holding c:\euro\plateforme.xml; the download and licence sites are the
// stand-in of stubs/, which refuses them.
class Program
{
    static void Main(string[] args)
    {
        Logger.Init(Environment.CurrentDirectory + "/example.log");
        var conf = new Conf();
        if (conf.Client == null)
        {
            Console.WriteLine("Pas de fichier " + Conf.path_plateforme_info);
            return;
        }
        conf.Categories.ForEach(c => Console.WriteLine("Catégorie      : " + c.Id + " " + c.Nom));
        conf.Logiciel.ForEach(l => Console.WriteLine("Logiciel       : " + l.Id + " " + l.Nom + (l.Install ? " installé, md5 " + l.Md5 : " non installé")));
        conf.Maintenance.ForEach(m => Console.WriteLine("Maintenance    : " + m.Nom + ":" + m.Port));
        Console.WriteLine("Mises à jour   : " + conf.GetMAJ().Count + ", site joignable : " + Conf.siteUP + " (voir example.log)");
        var secret = Crypto.Encrypt(args[0], args[1]);
        Console.WriteLine("Chiffré        : " + secret);
        Console.WriteLine("Déchiffré      : " + Crypto.Decrypt(secret, args[1]));
        try
        {
            Console.WriteLine("Licence valide : " + new Secure().check());
        }
        catch (Exception ex)
        {
            Console.WriteLine("Licence refusée : " + ex.Message);
        }
    }
}

using System;

// Example of Ixroro.Secure, called as a COM client calls it:
//   mono Ixroro.Secure.Example.exe
// On Windows it asks the running IxroRo service over its named pipe; under Mono there is no WMI and
// no named-pipe client, so it shows how the check fails.
class Program
{
    static void Main()
    {
        try
        {
            var secure = new Ixroro.Secure.Secure();
            Console.WriteLine("Fin de contrat : " + secure.getDateExpire());
            Console.WriteLine("Licence valide : " + secure.check());
        }
        catch (Exception ex)
        {
            Console.WriteLine("Vérification impossible : " + ex.GetType().Name + " : " + ex.Message);
        }
    }
}

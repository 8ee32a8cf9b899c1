/*
 * Makes the server's 3DES key and IV once, keeps them in the data folder and hands them to
 * TripleDesCipher at every start.
 */
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Cryptography;

public static class TripleDesKeyFile
{
    public static void Load(string dataFolder)
    {
        var path = Path.Combine(dataFolder, "tripledes.key");
        if (!File.Exists(path))
        {
            using var tripleDes = TripleDES.Create();
            File.WriteAllLines(path, [Convert.ToBase64String(tripleDes.Key), Convert.ToBase64String(tripleDes.IV)]);
        }

        var lines = File.ReadAllLines(path);
        TripleDesCipher.SetKey(Convert.FromBase64String(lines[0]));
        TripleDesCipher.SetIV(Convert.FromBase64String(lines[1]));
    }
}

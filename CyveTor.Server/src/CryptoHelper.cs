/*
 * Provides static helpers for a license-handling component. They turn byte arrays into text and
 * back: Base64 inside XML elements, separator-grouped hex, and a 32-symbol alphabet. They also
 * write RSA key parameters as XML and read them back, sign and verify SHA-1 hashes, wrap a
 * symmetric key and IV with RSA, and encrypt strings or a Hashtable under a symmetric algorithm.
 * Defining TRACE keeps the Trace.WriteLine call in WriteTrace compiled in. Two static flags are
 * shared by every caller: one controls what DeleteFileSafely does with failures, the other
 * controls which RSA provider CreateRsaProvider builds. Each writer must be paired with its reader
 * (WriteRsaXml/ReadRsaXml, EncryptSymmetricKey/DecryptSymmetricKey,
 * EncryptHashtable/DecryptHashtable, ToFormattedString/ParseFormattedString with the same format).
 */
#define TRACE

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal static class CryptoHelper
{
    /// <summary>
    /// Read only by DeleteFileSafely. When it is false, a delete failure propagates to the caller.
    /// When it is true, the failure is written to trace and swallowed.
    /// </summary>
    public static bool RethrowErrors
    {
        get => rethrowErrors;
        set => rethrowErrors = value;
    }

    /// <summary>
    /// When true, CreateRsaProvider skips the plain RSACryptoServiceProvider constructor and goes
    /// straight to the machine-key-store path, which exists only on Windows.
    /// </summary>
    public static bool SkipDefaultProvider
    {
        get => skipDefaultProvider;
        set => skipDefaultProvider = value;
    }
    private static bool rethrowErrors = IntConstants.NextStateKey(2) != 0;

    private static bool skipDefaultProvider = IntConstants.NextStateKey(0) != 0;

    /// <summary>
    /// A null value maps to a fixed number instead of being hashed. Otherwise the ComputeStringHash
    /// result is reduced modulo a constant and made non-negative, so the returned string holds only
    /// invariant-culture digits.
    /// </summary>
    public static string HashToDigits(string value)
    {
        int hash = (((value == null)) ? (IntConstants.NextStateKey(0)) : (ComputeStringHash(value)));
        hash = Math.Abs(hash % IntConstants.NextStateKey(25));
        return hash.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns a copy of value without any character that occurs anywhere in charactersToRemove,
    /// keeping the order of the others. A null value yields null rather than an exception.
    /// </summary>
    public static string StripCharacters(string value, string charactersToRemove)
    {
        if (value == null)
        {
            return (null);
        }
        StringBuilder builder = (new StringBuilder());
        string s = (value);
        for (int i = (IntConstants.NextStateKey(0)); i < s.Length; i = i + (IntConstants.NextStateKey(2)))
        {
            char ch = (s[i]);
            if (charactersToRemove.IndexOf(ch, IntConstants.NextStateKey(0)) < IntConstants.NextStateKey(0))
            {
                builder.Append(ch);
            }
        }
        return (builder.ToString());
    }

    /// <summary>
    /// Reads the text of the current element, drops the characters listed in the constant, and
    /// decodes what is left as Base64. It advances the reader past the element, which ReadRsaXml's
    /// loop relies on. Text that is still not valid Base64 throws FormatException.
    /// </summary>
    public static byte[] ReadBase64Element(XmlReader reader)
    {
        return (Convert.FromBase64String(StripCharacters(reader.ReadElementString(), StringConstants.afjo(18995))));
    }

    /// <summary>
    /// Same as ReadBase64Element, but ReadElementString(name) first requires the current element to
    /// have that name and throws XmlException otherwise.
    /// </summary>
    public static byte[] ReadNamedBase64Element(XmlReader reader, string name)
    {
        return (Convert.FromBase64String(StripCharacters(reader.ReadElementString(name), StringConstants.afjo(18996))));
    }

    public static void WriteBase64Element(XmlWriter writer, string name, byte[] data)
    {
        writer.WriteElementString(name, (Convert.ToBase64String(data)));
    }

    /// <summary>
    /// Writes one wrapper element containing a Base64 child for the modulus and one for the
    /// exponent. The CRT values and D are added only when includePrivateParameters is true. Asking
    /// for private parameters from a provider that holds only a public key makes ExportParameters
    /// throw CryptographicException.
    /// </summary>
    public static void WriteRsaXml(RSACryptoServiceProvider provider, XmlWriter writer, string elementName, bool includePrivateParameters)
    {
        RSAParameters rsa = (provider.ExportParameters(includePrivateParameters));
        writer.WriteStartElement(elementName);
        WriteBase64Element(writer, StringConstants.afjo(19001), rsa.Modulus);
        WriteBase64Element(writer, StringConstants.afjo(18977), rsa.Exponent);
        if (includePrivateParameters)
        {
            WriteBase64Element(writer, StringConstants.afjo(18990), rsa.P);
            WriteBase64Element(writer, StringConstants.afjo(19935), rsa.Q);
            WriteBase64Element(writer, StringConstants.afjo(19928), rsa.DP);
            WriteBase64Element(writer, StringConstants.afjo(18988), rsa.DQ);
            WriteBase64Element(writer, StringConstants.afjo(19923), rsa.InverseQ);
            WriteBase64Element(writer, StringConstants.afjo(19933), rsa.D);
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Parses the wrapper element written by WriteRsaXml and accepts its children in any order.
    /// Each child name is matched against the known fields, that element is consumed, and
    /// `continue` restarts the loop. Fields whose child is absent stay null, and ImportParameters
    /// decides whether the result is usable. For example, modulus and exponent alone import as a
    /// public key.
    /// </summary>
    public static void ReadRsaXml(RSACryptoServiceProvider provider, XmlReader reader, string elementName)
    {
        RSAParameters rsa = (new RSAParameters());
        reader.ReadStartElement(elementName);
        while (reader.IsStartElement())
        {
            string m = reader.Name;
            if (m != null)
            {
                int l = m.Length;
                // Branches on name length first, so most names are settled by one character
                // comparison before the full string comparison. In this branch only the first
                // character is compared.
                if (l == IntConstants.NextStateKey(2))
                {
                    char first = m[IntConstants.NextStateKey(0)];
                    if (first == IntConstants.NextStateKey(15))
                    {
                        rsa.D = (ReadBase64Element(reader));
                        // `continue` is what prevents the throw below. Each recognized child must
                        // end its branch this way.
                        continue;
                    }
                    if (first == IntConstants.NextStateKey(13))
                    {
                        rsa.P = (ReadBase64Element(reader));
                        continue;
                    }
                    if (first == IntConstants.NextStateKey(28))
                    {
                        rsa.Q = (ReadBase64Element(reader));
                        continue;
                    }
                }
                else if (l == IntConstants.NextStateKey(18))
                {
                    char second = m[IntConstants.NextStateKey(2)];
                    if (second == IntConstants.NextStateKey(13) && m == StringConstants.afjo(19961))
                    {
                        rsa.DP = (ReadBase64Element(reader));
                        continue;
                    }
                    if (second == IntConstants.NextStateKey(28) && m == StringConstants.afjo(19964))
                    {
                        rsa.DQ = (ReadBase64Element(reader));
                        continue;
                    }
                }
                else if (l == IntConstants.NextStateKey(7))
                {
                    if (m == StringConstants.afjo(19907))
                    {
                        rsa.Modulus = (ReadBase64Element(reader));
                        continue;
                    }
                }
                else if (l == IntConstants.NextStateKey(16))
                {
                    char first = m[IntConstants.NextStateKey(0)];
                    if (first == IntConstants.NextStateKey(26) && m == StringConstants.afjo(19915))
                    {
                        rsa.Exponent = (ReadBase64Element(reader));
                        continue;
                    }
                    if (first == IntConstants.NextStateKey(27) && m == StringConstants.afjo(19952))
                    {
                        rsa.InverseQ = (ReadBase64Element(reader));
                        continue;
                    }
                }
            }
            // Reached for any child that no branch consumed. That includes names of a recognized
            // length that fail the full comparison. The whole read stops with
            // InvalidOperationException naming the element.
            var message = string.Format(StringConstants.afjo(19939), reader.Name);
            throw new InvalidOperationException(message);
        }
        // Parameters are imported only after the closing tag has been read, so a malformed
        // document leaves the provider's existing key untouched.
        reader.ReadEndElement();
        provider.ImportParameters(rsa);
    }

    /// <summary>
    /// Formats each byte with the format-string constant. A separator goes before every byte whose
    /// index is a nonzero multiple of the group constant, so groups are equal-sized and there is no
    /// leading separator. An empty array gives an empty string.
    /// </summary>
    public static string BytesToHyphenHex(byte[] data)
    {
        StringBuilder builder = (new StringBuilder());
        for (int i = (IntConstants.NextStateKey(0)); i < data.Length; i = i + (IntConstants.NextStateKey(2)))
        {
            if (i > IntConstants.NextStateKey(0))
            {
                if (i % IntConstants.NextStateKey(18) == 0)
                {
                    builder.Append(StringConstants.afjo(19871));
                }
            }
            builder.Append(data[i].ToString(StringConstants.afjo(19869), CultureInfo.InvariantCulture));
        }
        return (builder.ToString());
    }

    public static byte[] HexToBytes(string text)
    {
        // Separator characters are removed first, so text produced by BytesToHyphenHex parses
        // back. A null text becomes null here and is rejected by the check below with
        // FormatException.
        string s = StripCharacters(text, StringConstants.afjo(19840));
        if (s == null || s.Length % IntConstants.NextStateKey(18) != 0)
        {
            throw new FormatException(StringConstants.afjo(19850));
        }
        // The output size is the stripped length divided by the characters-per-byte constant. The
        // check above guarantees this division has no remainder.
        byte[] b = new byte[Identity(s.Length / IntConstants.NextStateKey(18))];
        int i = (IntConstants.NextStateKey(0));
        int j = (IntConstants.NextStateKey(0));
        while (i < s.Length)
        {
            string sub = s.Substring(i, IntConstants.NextStateKey(18));
            // Each chunk is parsed as hexadecimal. A chunk with a non-hex character makes
            // byte.Parse throw FormatException.
            b[j] = byte.Parse(sub, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            i = i + (IntConstants.NextStateKey(18));
            j = j + (IntConstants.NextStateKey(2));
        }
        return (b);
    }

    /// <summary>
    /// Walks the input bit by bit. m is the index of the current byte and l tracks the bit position
    /// inside it. Each pass emits one alphabet symbol, choosing one of three cases depending on
    /// whether the symbol crosses into the next byte, ends exactly at the byte's end, or lies
    /// inside the current byte.
    /// </summary>
    public static string ToBase32String(byte[] data)
    {
        StringBuilder builder = (new StringBuilder());
        int l = (IntConstants.NextStateKey(30));
        int m = (IntConstants.NextStateKey(0));
        int n = (IntConstants.NextStateKey(0));
        while (m < data.Length)
        {
            byte b;
            // The symbol crosses a byte boundary. The code takes what is left of data[m], advances
            // m, and if another byte exists fills the remaining bits from it. At the final byte
            // those bits stay zero, so the last symbol is zero-padded.
            if (l > IntConstants.NextStateKey(16))
            {
                b = ((byte)(data[m++] >> ((l - IntConstants.NextStateKey(30)) & IntConstants.NextStateKey(31))));
                if (m != data.Length)
                {
                    b = ((byte)(((byte)(data[m] << ((IntConstants.NextStateKey(32) - l) & IntConstants.NextStateKey(31))) >> IntConstants.NextStateKey(20)) | b));
                }
                l = l - (IntConstants.NextStateKey(20));
            }
            else if (l == IntConstants.NextStateKey(16))
            {
                b = ((byte)(data[m++] >> IntConstants.NextStateKey(20)));
                l = l - (IntConstants.NextStateKey(20));
            }
            else
            {
                // The symbol lies wholly inside data[m]. m is not advanced, and l moves forward so
                // the next pass continues in the same byte.
                b = ((byte)((byte)(data[m] << ((IntConstants.NextStateKey(16) - l) & IntConstants.NextStateKey(31))) >> IntConstants.NextStateKey(20)));
                l = l + (IntConstants.NextStateKey(30));
            }
            builder.Append(StringConstants.afjo(19873)[(int)b]);
            // Uses the length after appending the symbol. Whenever this count hits a multiple of
            // the grouping constant, a separator character is appended, splitting the output into
            // fixed-size groups.
            n = builder.Length + (IntConstants.NextStateKey(2));
            if (n > IntConstants.NextStateKey(0) && n % IntConstants.NextStateKey(30) == 0)
            {
                builder.Append((char)IntConstants.NextStateKey(33));
            }
        }
        // Removes a separator left at the very end, so output never ends with one. Empty input
        // skips the loop and returns an empty string.
        if (builder.Length > IntConstants.NextStateKey(0) && builder[builder.Length - IntConstants.NextStateKey(2)] == IntConstants.NextStateKey(33))
        {
            builder.Remove(builder.Length - IntConstants.NextStateKey(2), IntConstants.NextStateKey(2));
        }
        return (builder.ToString());
    }

    public static byte[] FromBase32String(string text)
    {
        // Separators are stripped and the text is upper-cased, so grouped or lower-case input
        // decodes like ToBase32String output.
        text = StripCharacters(text, StringConstants.afjo(19782));
        text = text.ToUpper();
        // Output length is the symbol count scaled by the bits-per-symbol to bits-per-byte ratio
        // with integer division. Partial trailing bits from padding are therefore dropped.
        int j = text.Length * IntConstants.NextStateKey(30) / IntConstants.NextStateKey(16);
        byte[] bytes = new byte[j];
        // Short input is decoded directly from its first two symbols into a single byte, without
        // the accumulator loop.
        if (text.Length < IntConstants.NextStateKey(20))
        {
            bytes[IntConstants.NextStateKey(0)] = ((byte)((StringConstants.afjo(19784).IndexOf(text[IntConstants.NextStateKey(0)])) | ((StringConstants.afjo(19784).IndexOf(text[IntConstants.NextStateKey(2)])) << IntConstants.NextStateKey(30))));
            return (bytes);
        }
        // i is a bit accumulator seeded with the first two symbols. k is the index of the next
        // unread character. n counts the bits currently held in i.
        int i = ((StringConstants.afjo(19784).IndexOf(text[IntConstants.NextStateKey(0)])) | ((StringConstants.afjo(19784).IndexOf(text[IntConstants.NextStateKey(2)])) << IntConstants.NextStateKey(30)));
        int k = IntConstants.NextStateKey(18);
        int n = IntConstants.NextStateKey(23);
        for (j = IntConstants.NextStateKey(0); j < bytes.Length; j = j + (IntConstants.NextStateKey(2)))
        {
            // Emits the low byte of the accumulator, shifts it out, and lowers the bit count. It
            // then refills from the text while fewer than a byte's worth of bits remain and
            // characters are left.
            bytes[j] = (byte)i;
            i = i >> IntConstants.NextStateKey(16);
            n = n - (IntConstants.NextStateKey(16));
            while (n < IntConstants.NextStateKey(16) && k < text.Length)
            {
                i = i | ((StringConstants.afjo(19784).IndexOf(text[k++])) << (n & IntConstants.NextStateKey(31)));
                n = n + (IntConstants.NextStateKey(30));
            }
        }
        return (bytes);
    }

    /// <summary>
    /// Any format value other than the one compared here falls back to hex. ParseFormattedString
    /// uses the same test, so the same format value round-trips.
    /// </summary>
    public static string ToFormattedString(byte[] data, AutoTagMode format)
    {
        return (((((int)format) == IntConstants.NextStateKey(2))) ? (ToBase32String(data)) : (BytesToHyphenHex(data)));
    }

    public static byte[] ParseFormattedString(string text, AutoTagMode format)
    {
        return (((((int)format) == IntConstants.NextStateKey(2))) ? (FromBase32String(text)) : (HexToBytes(text)));
    }

    /// <summary>
    /// Tries the default CSP with the key-size constant unless SkipDefaultProvider is set. Any
    /// exception is swallowed so the fallback can run. The fallback uses the machine key store
    /// instead of the user profile, and only on Windows; elsewhere it throws
    /// InvalidOperationException. The caller owns the returned provider.
    /// </summary>
    public static RSACryptoServiceProvider CreateRsaProvider()
    {
        RSACryptoServiceProvider rsa = null;
        if (!SkipDefaultProvider)
        {
            try
            {
                rsa = (new RSACryptoServiceProvider(IntConstants.NextStateKey(34)));
            }
            catch
            {
            }
        }
        if (rsa == null)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new InvalidOperationException(StringConstants.afjo(19817));
            }
            CspParameters parameters = (new CspParameters());
            parameters.Flags = CspProviderFlags.UseMachineKeyStore;
            rsa = (new RSACryptoServiceProvider(IntConstants.NextStateKey(34), parameters));
        }
        return (rsa);
    }

    /// <summary>
    /// Hashes with SHA-1 and signs the digest. A null algorithm name makes RSACryptoServiceProvider
    /// treat the hash as SHA-1. Signing requires the provider to hold a private key.
    /// </summary>
    public static byte[] SignSha1(RSACryptoServiceProvider provider, byte[] data)
    {
        SHA1 sha1 = (SHA1.Create());
        byte[] hash = (sha1.ComputeHash(data));
        return (provider.SignHash(hash, (string)null));
    }

    /// <summary>
    /// Recomputes the SHA-1 digest of data and checks the signature against it. A mismatch returns
    /// false rather than throwing.
    /// </summary>
    public static bool VerifySha1(RSACryptoServiceProvider provider, byte[] data, byte[] signature)
    {
        SHA1 sha1 = (SHA1.Create());
        byte[] hash = (sha1.ComputeHash(data));
        return (provider.VerifyHash(hash, (string)null, signature));
    }

    /// <summary>
    /// RSA-encrypts Key and IV separately. The output blob is a length prefix from BitConverter
    /// (machine byte order) followed by the encrypted key, then a second length prefix followed by
    /// the encrypted IV, all returned as Base64. The padding flag passed to Encrypt must match the
    /// one used in DecryptSymmetricKey.
    /// </summary>
    public static string EncryptSymmetricKey(RSACryptoServiceProvider provider, SymmetricAlgorithm algorithm)
    {
        MemoryStream ms = (new MemoryStream());
        byte[] keyBytes = provider.Encrypt(algorithm.Key, IntConstants.NextStateKey(0) != 0);
        int kl = keyBytes.Length;
        byte[] ivBytes = provider.Encrypt(algorithm.IV, IntConstants.NextStateKey(0) != 0);
        int ivl = ivBytes.Length;
        ms.Write(BitConverter.GetBytes(kl), IntConstants.NextStateKey(0), IntConstants.NextStateKey(19));
        ms.Write(keyBytes, IntConstants.NextStateKey(0), keyBytes.Length);
        ms.Write(BitConverter.GetBytes(ivl), IntConstants.NextStateKey(0), IntConstants.NextStateKey(19));
        ms.Write(ivBytes, IntConstants.NextStateKey(0), ivBytes.Length);
        ms.Flush();
        return (Convert.ToBase64String(ms.ToArray()));
    }

    public static void DecryptSymmetricKey(RSACryptoServiceProvider provider, SymmetricAlgorithm algorithm, string encryptedKey)
    {
        // Reads the layout written by EncryptSymmetricKey in the same order: key length, key, IV
        // length, IV. It sets Key and IV on the algorithm instance passed in, replacing whatever
        // it held.
        byte[] cd = (Convert.FromBase64String(encryptedKey));
        MemoryStream ms = (new MemoryStream(cd));
        byte[] lengthBytes = new byte[IntConstants.NextStateKey(19)];
        ms.Read(lengthBytes, IntConstants.NextStateKey(0), IntConstants.NextStateKey(19));
        int kl = BitConverter.ToInt32(lengthBytes, IntConstants.NextStateKey(0));
        byte[] keyBytes = new byte[kl];
        ms.Read(keyBytes, IntConstants.NextStateKey(0), kl);
        algorithm.Key = provider.Decrypt(keyBytes, IntConstants.NextStateKey(0) != 0);
        ms.Read(lengthBytes, IntConstants.NextStateKey(0), IntConstants.NextStateKey(19));
        int ivl = BitConverter.ToInt32(lengthBytes, IntConstants.NextStateKey(0));
        byte[] ivBytes = new byte[ivl];
        ms.Read(ivBytes, IntConstants.NextStateKey(0), ivBytes.Length);
        algorithm.IV = provider.Decrypt(ivBytes, IntConstants.NextStateKey(0) != 0);
    }

    /// <summary>
    /// Serializes the table as XML under a root element. Each entry becomes a child element named
    /// by the key's ToString with the value's ToString as text, so keys must be valid XML names.
    /// The whole XML stream is encrypted into memory.
    /// </summary>
    public static byte[] EncryptHashtable(SymmetricAlgorithm algorithm, Hashtable table)
    {
        MemoryStream ms = (new MemoryStream());
        CryptoStream cs = new CryptoStream(ms, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
        XmlTextWriter xw = new XmlTextWriter(cs, Encoding.UTF8);
        xw.WriteStartElement(StringConstants.afjo(19765));
        foreach (DictionaryEntry de in (table))
        {
            xw.WriteElementString(de.Key.ToString(), de.Value.ToString());
        }
        xw.WriteEndElement();
        // The writer is closed before the CryptoStream so the final padded block is flushed into
        // ms. Reading ms earlier would lose the last block. MemoryStream.ToArray still works after
        // the stream is closed.
        xw.Close();
        cs.Close();
        ms.Flush();
        return (ms.ToArray());
    }

    /// <summary>
    /// Decrypts the data and reads it as an XML fragment. Each child of the root becomes one entry
    /// keyed by element name. A repeated name overwrites the earlier value through the indexer. A
    /// wrong key or IV surfaces as a CryptographicException or XmlException.
    /// </summary>
    public static Hashtable DecryptHashtable(SymmetricAlgorithm algorithm, byte[] data)
    {
        Hashtable ht = (new Hashtable());
        MemoryStream ms = (new MemoryStream(data));
        try
        {
            CryptoStream cs = (new CryptoStream(ms, algorithm.CreateDecryptor(), CryptoStreamMode.Read));
            try
            {
                XmlTextReader xr = (new XmlTextReader(cs, XmlNodeType.Element, null));
                try
                {
                    // A null resolver stops the reader from fetching any external entity or DTD
                    // referenced in the decrypted text.
                    xr.XmlResolver = null;
                    xr.ReadStartElement(StringConstants.afjo(19772));
                    while (xr.IsStartElement())
                    {
                        ht[xr.Name] = (xr.ReadElementString());
                    }
                    xr.ReadEndElement();
                }
                finally
                {
                    if (xr != null)
                    {
                        ((IDisposable)xr).Dispose();
                    }
                }
            }
            finally
            {
                if (cs != null)
                {
                    ((IDisposable)cs).Dispose();
                }
            }
        }
        finally
        {
            if (ms != null)
            {
                ((IDisposable)ms).Dispose();
            }
        }
        return (ht);
    }

    /// <summary>
    /// Encodes text as UTF-8 and encrypts it in one TransformFinalBlock call using the algorithm's
    /// current Key and IV. DecryptString must use the same Key and IV.
    /// </summary>
    public static byte[] EncryptString(SymmetricAlgorithm algorithm, string text)
    {
        var dataToEncrypt = (Encoding.UTF8.GetBytes(text));
        return (algorithm.CreateEncryptor().TransformFinalBlock(dataToEncrypt, IntConstants.NextStateKey(0), dataToEncrypt.Length));
    }

    public static string DecryptString(SymmetricAlgorithm algorithm, byte[] data)
    {
        var decryptedByteArray = (algorithm.CreateDecryptor().TransformFinalBlock(data, IntConstants.NextStateKey(0), data.Length));
        return (Encoding.UTF8.GetString(decryptedByteArray));
    }

    /// <summary>
    /// Looks for a manifest resource named after the assembly with the first suffix, then with the
    /// second. The resource is deserialized expecting an object array holding a Hashtable at a
    /// fixed index. Returns the value of the first entry whose trimmed key starts with
    /// type.FullName, or null if any step finds nothing. Hashtable enumeration order is
    /// unspecified, so when several keys match, which one wins is not fixed.
    /// </summary>
    [Obsolete("BinaryFormatter is obsolete on .net 5", false)]
    internal static string FindEmbeddedResourceValue(Assembly assembly, Type type)
    {
        string name = assembly.GetName().Name;
        string resourceName = name + StringConstants.afjo(19751);
        Stream s = assembly.GetManifestResourceStream(resourceName);
        if (s == null) { resourceName = name + StringConstants.afjo(19665); s = assembly.GetManifestResourceStream(resourceName); }
        string ret = null;
        if (s != null)
        {
            IFormatter formatter = new BinaryFormatter();
            object[] rl = (formatter.Deserialize(s) as object[]);
            if (rl != null)
            {
                Hashtable ht = (rl[IntConstants.NextStateKey(2)] as Hashtable);
                if (ht != null)
                {
                    foreach (DictionaryEntry de in (ht))
                    {
                        string key = de.Key as string;
                        if (key != null)
                        {
                            key = key.Trim();
                            if (key.IndexOf(type.FullName) == 0)
                            {
                                ret = de.Value as string;
                                break;
                            }
                        }
                    }
                }
            }
            s.Close();
        }
        return (ret);
    }

    /// <summary>
    /// A missing file is a no-op. For other failures, `throw;` rethrows with the original stack
    /// when RethrowErrors is false. Otherwise a formatted message with the error and path is
    /// traced.
    /// </summary>
    internal static void DeleteFileSafely(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            if (!RethrowErrors)
                throw;

            var message = (string.Format(LicenseMessages.ReservedMessage, ex.Message, path));
            WriteTrace(LicenseMessages.PlaceholderMessage, message);
        }
    }

    /// <summary>
    /// Writes only when the process is not user-interactive. Category and message are joined with
    /// the separator constant.
    /// </summary>
    internal static void WriteTrace(string category, string message)
    {
        if (!Environment.UserInteractive)
        {
            Trace.WriteLine(category + StringConstants.afjo(19651) + message);
        }
    }

    /// <summary>
    /// Prefers the design-time type resolution service offered by the license context to locate the
    /// type's assembly. If that yields no directory, it falls back to the directory of
    /// Assembly.Location, or to the application base directory when type is null.
    /// </summary>
    internal static string GetAssemblyDirectory(LicenseContext context, Type type)
    {
        string fileDirectory = null;
        if (context != null)
        {
            if (type != (Type)null)
            {
                ITypeResolutionService typeService = (ITypeResolutionService)(context.GetService(typeof(ITypeResolutionService)));
                if (typeService != null)
                {
                    fileDirectory = typeService.GetPathOfAssembly(type.Assembly.GetName());
                    fileDirectory = Path.GetDirectoryName(fileDirectory);
                }
            }
        }
        if (fileDirectory == null)
        {
            if (type == (Type)null)
            {
                fileDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                fileDirectory = Path.GetDirectoryName(type.Assembly.Location);
            }
        }
        return (fileDirectory);
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static int Identity(int value)
    {
        return (value);
    }

    /// <summary>
    /// Reference equality is checked first, which also makes two nulls equal. One null is unequal,
    /// as are different lengths. Otherwise the loop compares bytes and returns at the first
    /// difference.
    /// </summary>
    internal static bool ArraysEqual(byte[] first, byte[] second)
    {
        if (first == second)
        {
            return (IntConstants.NextStateKey(2)) != 0;
        }
        if (first == null || second == null)
        {
            return (IntConstants.NextStateKey(0)) != 0;
        }
        if (first.Length != second.Length)
        {
            return (IntConstants.NextStateKey(0)) != 0;
        }
        for (int i = (IntConstants.NextStateKey(0)); i < first.Length; i = i + (IntConstants.NextStateKey(2)))
        {
            if (first[i] != second[i])
            {
                return (IntConstants.NextStateKey(0)) != 0;
            }
        }
        return (IntConstants.NextStateKey(2)) != 0;
    }

    /// <summary>
    /// Starts from a seed and, for each byte, adds the hash shifted left to itself and XORs in the
    /// byte. Int overflow wraps in the default unchecked context. The result is reduced by a
    /// modulus and cast to ushort.
    /// </summary>
    internal static ushort ComputeChecksum(byte[] data)
    {
        int hash = (IntConstants.NextStateKey(35));
        for (int i = (IntConstants.NextStateKey(0)); i < data.Length; i = i + (IntConstants.NextStateKey(2)))
        {
            int binByte = data[i];
            hash = (((hash << IntConstants.NextStateKey(30)) + hash) ^ binByte);
        }
        hash = hash % IntConstants.NextStateKey(10);
        return ((ushort)hash);
    }

    /// <summary>
    /// Uses the same shift-add-XOR recurrence as ComputeChecksum but over UTF-16 code units with no
    /// reduction. The full int goes to HashToDigits.
    /// </summary>
    private static int ComputeStringHash(string value)
    {
        int hash = (IntConstants.NextStateKey(35));
        for (int i = (IntConstants.NextStateKey(0)); i < value.Length; i = i + (IntConstants.NextStateKey(2)))
        {
            int ch = value[i];
            hash = (((hash << IntConstants.NextStateKey(30)) + hash) ^ ch);
        }
        return (hash);
    }
}

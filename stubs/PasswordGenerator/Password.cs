// Stand-in for the PasswordGenerator package (not served): random passwords of the chosen
// character kinds, with at least one character of each kind chosen.
using System.Security.Cryptography;

namespace PasswordGenerator;

/// <summary>
/// Builds each password from one random character of every chosen kind plus random characters drawn
/// from all chosen kinds. The result is shuffled with the cryptographic generator.
/// </summary>
public class Password
{
    private const string Lower = "abcdefghijklmnopqrstuvwxyz";
    private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string Numeric = "0123456789";
    private const string Special = "!@#$%^&*()-_=+[]{}<>?";

    private readonly string[] _sets;
    private readonly int _length;

    public Password(bool includeLowercase, bool includeUppercase, bool includeNumeric, bool includeSpecial, int passwordLength)
    {
        _sets = new[] { includeLowercase ? Lower : null, includeUppercase ? Upper : null, includeNumeric ? Numeric : null, includeSpecial ? Special : null }
            .Where(s => s != null).ToArray();
        if (_sets.Length == 0 || passwordLength < _sets.Length)
        {
            throw new ArgumentException("Choose at least one kind of character and a length of at least one per kind.");
        }
        _length = passwordLength;
    }

    public string Next()
    {
        var all = string.Concat(_sets);
        var chars = _sets.Select(Pick).Concat(Enumerable.Range(0, _length - _sets.Length).Select(_ => Pick(all))).ToArray();
        RandomNumberGenerator.Shuffle(chars.AsSpan());
        return new string(chars);
    }

    private static char Pick(string set) => set[RandomNumberGenerator.GetInt32(set.Length)];
}

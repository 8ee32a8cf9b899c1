/*
 * A System.ComponentModel.License whose key, seat count and product name are fixed by its
 * constructor.
 */
using System.ComponentModel;

internal class ClientLicense : License
{
    private string _licenseKey;
    private int _quantity;
    private string _name;

    public ClientLicense(string licenseKey, int quantity, string name)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _name = name;
    }

    public override string LicenseKey => _licenseKey;

    public string ProductName => _name;
    public int SeatCount => _quantity;

    /// <summary>
    /// Dispose does nothing because the instance holds only strings and a number.
    /// </summary>
    public override void Dispose()
    {
    }
}

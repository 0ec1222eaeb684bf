namespace MiviTra.License
{
    /// <summary>
    /// Kind of a licence, stored as an int in the licence record (LicenseInfo). In order: a trial,
    /// standard, professional, enterprise, site and volume licence (1 to 6), g an evaluation and
    /// h a developer licence, i unlimited.
    /// </summary>
    internal enum LicenseKind
    {
        a = 1,
        b = 2,
        c = 3,
        d = 4,
        e = 5,
        f = 6,
        g = 7,
        h = 8,
        i = 999,
    }
}

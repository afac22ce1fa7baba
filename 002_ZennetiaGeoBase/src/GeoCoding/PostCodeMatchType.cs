namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Values are numbered in order; the deprecated Overlapping alias shares value 3 with
    /// ShortFormMatchWithLastCharError.
    /// </summary>
    internal enum PostCodeMatchType
    {
        FullPostCodeMatch,
        ShortFormPostCodeMatch,
        ShortFormPrefixMatch,
        Overlapping = ShortFormMatchWithLastCharError,  // deprecated
        ShortFormMatchWithLastCharError = 3, // LastCharacterError or LastCharError indicates that the mismatch is only in the last character of the postcode
        ShortFormMatchWithMinorError, // Minor error indicates that the mismatch could be due to OCR, data input, or other errors of that nature.
        ShortFormMatchWithMultiCharError, // This indicates that the mismatch is more than one character but suggests matches in within the 50 closest postcodes.
        Nearby,
        ShortFormPrefixMatchWithError,
        UnverifiedInvalidPostcode,
        Invalid,
        NoMatch
    }
}

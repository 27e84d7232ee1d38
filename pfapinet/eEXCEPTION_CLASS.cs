namespace pfapinet
{
    public enum eEXCEPTION_CLASS
    {

        EXC_GENERIC,                            //Generic exception class
        EXC_TLS,
        EXC_CERT_REVOKED,
        /// <summary>
        /// Implicitly numbered 3, the count of members above it, since numbering starts at zero.
        /// </summary>
        EXC_MAX
    }
}

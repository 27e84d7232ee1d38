// STAND-IN for the licence server's client library, which this project cannot have. It opens no
// server, registers nothing and refuses every key with error code 101 (key not found). Only the
// members LicenseHelper calls are here.
namespace Ekc
{
    public class KeyCheck
    {
        public KeyCheck(uint productId, int major, int minor, int build, string serverKey, string location)
        {
        }

        public bool OpenKeySrv(int mode) => false;

        public bool InitLicKey() => false;

        public bool IsRegistered() => false;
    }

    public class AutoActivation
    {
        public const int Refused = 101;

        public int ErrCode { get; private set; }

        public string ErrStr { get; private set; } = string.Empty;

        public Ekasrv.Server.GetProductStatusRes GetProductStatus(string activationKey)
        {
            Refuse();
            return new Ekasrv.Server.GetProductStatusRes { ErrorCode = Refused, ProductTitle = string.Empty };
        }

        public bool AutoActivate(KeyCheck keyCheck, string activationKey)
        {
            Refuse();
            return false;
        }

        private void Refuse()
        {
            ErrCode = Refused;
            ErrStr = "key refused: no licence server";
        }
    }
}

namespace Ekasrv.Server
{
    public class GetProductStatusRes
    {
        public int ErrorCode { get; set; }
        public string ProductTitle { get; set; }
    }
}

namespace Upd
{
    public class UpdateCheck
    {
        public UpdateCheck(uint productId, uint version, uint build)
        {
        }
    }

    public class ReturnStatus
    {
    }
}

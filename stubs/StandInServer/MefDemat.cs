// Stand-in MEF demat services: prescriptions sent and cancelled (filled in by the demat part).
using System.Xml.Linq;

namespace StandIn
{
    public partial class MefServer
    {
        private XElement Demat(XElement user, XElement operation) => null;
    }
}

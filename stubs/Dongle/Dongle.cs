// Stand-in for the licence dongle. No dongle can be had here, so every product code is refused and
// the licence checks that ask it stay in force.
namespace BeldeVia.Common
{
    /// <summary>
    /// The licence dongle: tells whether a product code is licensed.
    /// </summary>
    public sealed class Dongle
    {
        /// <summary>
        /// Product codes the dongle can hold.
        /// </summary>
        public enum ProductCode
        {
            RalteFenSuite,
            RalteFenSuiteRuntimeDongle,
            ProSuite,
            RalteFenSdk,
            FrameGrabberLicense,
            RemoteClient,
        }

        /// <summary>
        /// The dongle of this machine.
        /// </summary>
        public static Dongle Instance { get; } = new Dongle();

        private Dongle()
        {
        }

        /// <summary>
        /// Always false: this stand-in holds no licence.
        /// </summary>
        public bool TestRalteFenProductCode(ProductCode code)
        {
            return false;
        }
    }
}

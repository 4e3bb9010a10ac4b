/*
 * Feeds IsVirtual the make, model and serial a machine reports, then checks both the nullable
 * verdict and the virtualisation family it names. A null verdict means the data was not enough to
 * decide, and a null family goes with a physical machine.
 */
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace Helpers.Tests
{
    public class DeviceHelperTests
    {
        /// <summary>
        /// The rows sharing one make test more than the make alone. A known hardware model reads as
        /// physical. With an Unknown model the serial decides: an empty, GUID-shaped or
        /// 15-character serial reads as virtual, but a 10-character one does not. The family is not
        /// always the make text.
        /// </summary>
        [Theory]
        [InlineData("VMware, Inc.", "VMware Virtual Platform", "", true, "VMware")]
        [InlineData("Microsoft Corporation", "Virtual Machine", "", true, "Microsoft")]
        [InlineData("Xen", "HVM domU", "", true, "Xen")]
        [InlineData("innotek GmbH", "VirtualBox", "", true, "Oracle")]
        [InlineData("QEMU", "Standard PC", "", true, "QEMU")]
        [InlineData("Google", "Google Compute Engine", "", true, "Google")]
        [InlineData("OpenStack Foundation", "OpenStack Nova", "", true, "OpenStack")]
        [InlineData("Red Hat", "KVM", "", true, "KVM")]
        [InlineData("Parallels Software", "Parallels ARM Virtual Machine", "", true, "Parallels")]
        [InlineData("Amazon EC2", "t3.micro", "", true, "Amazon")]
        [InlineData("Bochs", "Bochs", "", true, "Bochs")]
        [InlineData("HP", "_HP_VMM", "", true, "HP")]
        [InlineData("oVirt", "RHEV Hypervisor", "", true, "oVirt")]
        [InlineData("Nutanix", "AHV", "", true, "Nutanix")]
        [InlineData("Nutanix", "NX-3060-G5", "", false, "Nutanix")]
        [InlineData("Nutanix", "Unknown", "", true, "Nutanix")]
        [InlineData("Nutanix", "Unknown", "0f8fad5b-d9cb-469f-a165-70867728950e", true, "Nutanix")]
        [InlineData("Nutanix", "Unknown", "ABC1234567", false, "Nutanix")]
        [InlineData("Nutanix", "Unknown", "ABC123456789012", true, "Nutanix")]
        [InlineData("Dell Inc.", "PowerEdge R740", "", false, null)]
        public void TellsEachFamily(string make, string model, string serial, bool? isVirtual, string type)
        {
            var result = DeviceHelper.IsVirtual(make, model, serial);

            Assert.Equal(isVirtual, result.IsVirtual);
            Assert.Equal(type, result.VirtualisationType);
        }

        [Fact]
        public void UnknownWithNoData()
        {
            Assert.Null(DeviceHelper.IsVirtual(null, null, null).IsVirtual);
            // The two-argument call leaves the serial out. An empty model makes the verdict null,
            // even though the same make with a model gives false.
            Assert.Null(DeviceHelper.IsVirtual("Dell Inc.", "").IsVirtual);
        }
    }
}

/*
 * Infers whether a device is a virtual machine from its make, model and serial number, and which
 * platform it runs on. IsVirtual works through an ordered chain of case-insensitive checks and
 * returns at the first match, so order matters: a Google make with a KVM model is labelled Google
 * before the plain KVM rule can see it. Nutanix makes get their own sub-decision based on model
 * prefix and serial number shape. When nothing matches, a non-empty model means physical;
 * otherwise the answer stays unknown.
 */
using System;
using System.Linq;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class DeviceHelper
    {
        /// <summary>
        /// Both properties stay null until a rule sets them, so a caller can tell "unknown" apart
        /// from a definite false.
        /// </summary>
        public class IsVirtualResult
        {
            /// <summary>
            ///     Is the Device Virtual or not; null if unknown
            /// </summary>
            public bool? IsVirtual { get; set; }

            /// <summary>
            ///     The type of virtualisation; null if unknown
            /// </summary>
            public string VirtualisationType { get; set; }
        }

        /// <summary>
        ///     Looks at physical device, make, model, and serial number to infer if its a virtual machine or not, as best it can.
        /// </summary>
        /// <param name="Make"></param>
        /// <param name="Model"></param>
        /// <param name="SerialNumber">Optional, but used to help discern if its a Nutanix host</param>
        /// <returns>
        ///     Null if unknown, TRUE if the device is virtual, FALSE if Make and Model are not empty and no match against
        ///     hypervisors
        /// </returns>
        public static IsVirtualResult IsVirtual(string Make, string Model, string SerialNumber = "")
        {
            // Every early return below hands back this object, so any path that sets nothing
            // reports unknown.
            IsVirtualResult result = new IsVirtualResult();

            // No info means we don't know
            if (string.IsNullOrEmpty(Make) && string.IsNullOrEmpty(Model) && string.IsNullOrEmpty(SerialNumber))
            {
                // Only the case where all three inputs are null or empty ends here; a null make
                // next to a real model goes on to the checks.
                return result;
            }

            // Leave comparisons case insensitive-it's best we can do with this
            var comparisonsMode = StringComparison.InvariantCultureIgnoreCase;

         // Nulls become empty strings so the Equals and StartsWith calls below cannot throw when
         // only some inputs are missing.
         if(Make == null) Make=string.Empty;
         if(Model == null) Model=string.Empty;
         if(SerialNumber == null) SerialNumber=string.Empty;

            // The serial number only needs to begin with the prefix, so any serial starting with
            // it counts even if make and model say nothing.
            if (Model.Equals("VMware Virtual Platform", comparisonsMode)
                || Model.Equals("VMware7,1", comparisonsMode)
                || Make.Equals("VMware, Inc.", comparisonsMode)
                || SerialNumber.StartsWith("VMware", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "VMware";
                return result;
            }

            if (Model.Equals("Virtual Machine", comparisonsMode)
                       || Model.Equals("Azure Cloud", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Microsoft";
                return result;
            }

            if (Model.Equals("HVM domU", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Xen";
                return result;
            }

            if (Model.Equals("VirtualBox", comparisonsMode)
                || Make.Equals("innotek GmbH", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Oracle";
                return result;
            }

            // The type is set before the virtual flag is decided, so every Nutanix make is
            // reported as Nutanix whether physical or virtual.
            if (Make.Equals("Nutanix", StringComparison.OrdinalIgnoreCase))
            {
                result.VirtualisationType = "Nutanix";
                string[] physicalModelPrefixes = new string[]
                {
                    "NX-", "NX", "HX", "XC", "UCS", "ProLiant", "Apollo", "XF", "HA", "Express5800"
                };

                if (Model.Equals("AHV", StringComparison.OrdinalIgnoreCase))
                {
                    result.IsVirtual = true;
                }
                else if (physicalModelPrefixes.Any(prefix => Model.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                {
                    // A model starting with any listed prefix counts as physical, e.g. "NX-3060";
                    // because "NX" also matches everything "NX-" does, the order of the list does
                    // not change the result.
                    result.IsVirtual = false;
                }
                // A Nutanix machine with no serial number, or a GUID as its serial number, is treated as a VM
                else if (string.IsNullOrWhiteSpace(SerialNumber))
                {
                    result.IsVirtual = true;
                }
                else if (Guid.TryParse(SerialNumber, out _))
                {
                    result.IsVirtual = true;
                }
                else if ((SerialNumber.Length >= 10 && SerialNumber.Length <= 14) && SerialNumber.All(c => char.IsLetterOrDigit(c)))
                {
                    // A serial of 10 to 14 characters, all letters or digits, is taken as
                    // physical; a 12-character alphanumeric serial lands here.
                    result.IsVirtual = false;
                }
                else
                {
                    // Any other serial shape, such as 9 characters or one containing a dash, falls
                    // through to virtual.
                    result.IsVirtual = true;
                }

                return result;
            }

            if (Make.Equals("QEMU", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "QEMU";
                return result;
            }

            if (Model.Equals("Google Compute Engine", comparisonsMode)
                || (Make.Equals("Google", comparisonsMode) && Model.Equals("KVM", comparisonsMode))
            )
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Google";
                return result;
            }

            if (Model.Equals("OpenStack Compute", comparisonsMode)
                || Model.Equals("OpenStack Nova", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "OpenStack";
                return result;
            }

            // This rule runs after the Google check, so only KVM models that are not paired with a
            // Google make reach it.
            if (Model.Equals("KVM", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "KVM";
                return result;
            }

            // The StartsWith test already covers the exact match, so any model beginning with
            // "Parallels" is labelled here.
            if (Model.Equals("Parallels Virtual Platform", comparisonsMode)
                || Model.StartsWith("Parallels", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Parallels";
                return result;
            }

            if (Make.Equals("Amazon EC2", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Amazon";
                return result;
            }

            if (Model.Equals("Bochs", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "Bochs";
                return result;
            }

            if (Model.Equals("_HP_VMM", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "HP";
                return result;
            }

            if (Make.Equals("oVirt", comparisonsMode))
            {
                result.IsVirtual = true;
                result.VirtualisationType = "oVirt";
                return result;
            }

            // No hypervisor rule matched, so a known model is taken as physical hardware, and the
            // virtualisation type stays null.
            if (!string.IsNullOrEmpty(Model))
            {
                result.IsVirtual = false;
                return result;
            }

            // Reached when the model is empty and neither make nor serial matched a rule, e.g.
            // make "Dell" with no model; both fields stay null.
            return result;
        }
    }
}

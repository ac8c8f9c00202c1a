/*
 * Exported through MEF as an IDeviceFactory so the host can discover it. It keeps the two
 * application-state services it receives and passes them to every VivaScaleDevice it creates,
 * using the incoming string as the device key and a fixed display name.
 */
using System;
using System.ComponentModel.Composition;
using Samba.Presentation.Services;
using Samba.Services.Common.Device;

namespace SYRIVO.SambaModules.MettlerToledoVivaScale
{
    [Export(typeof(IDeviceFactory))]
    public sealed class VivaScaleFactory : AbstractDeviceFactory
    {
        private readonly IApplicationState _applicationState;
        private readonly IApplicationStateSetter _applicationStateSetter;

        [ImportingConstructor]
        public VivaScaleFactory(IApplicationState applicationState, IApplicationStateSetter applicationStateSetter)
        {
            _applicationState = applicationState;
            _applicationStateSetter = applicationStateSetter;
        }

        public override Func<string, IDevice> GetGenerateDeviceFunction()
        {
            return x => new VivaScaleDevice(x, GetName(), _applicationState, _applicationStateSetter);
        }

        protected override string GetName()
        {
            return "Mettler Toledo Viva Scale";
        }
    }
}

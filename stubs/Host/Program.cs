// Stand-in for the POS host (a WPF program, not rebuilt): the host's part that loads the module
// through MEF and drives it. Usage: dotnet run --project stubs/Host -- KEY, from the folder that
// holds KEY.json; each line of standard input, "REQUEST [CR]", runs the host's scale action.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Samba.Presentation.Common;
using Samba.Presentation.Services;
using Samba.Presentation.Services.Common;
using Samba.Services.Common.Device;

var applicationState = new ApplicationState();
var container = new CompositionContainer(new DirectoryCatalog(AppContext.BaseDirectory, "MettlerToledoVivaScale.dll"));
container.ComposeExportedValue<IApplicationState>(applicationState);
container.ComposeExportedValue<IApplicationStateSetter>(applicationState);
var factory = container.GetExportedValue<IDeviceFactory>();
Console.WriteLine(factory.Name);

var device = factory.GetGenerateDeviceFunction()(args[0]);
if (!device.InitializeDevice())
{
    return 1;
}

var refreshed = new AutoResetEvent(false);
EventServiceFactory.EventService.GetEvent<GenericEvent<EventAggregator>>().Subscribe(e =>
{
    if (e.Topic == "Refresh Numerator")
    {
        Console.WriteLine(applicationState.NumberpadValue);
        refreshed.Set();
    }
});

string line;
while ((line = Console.ReadLine()) != null)
{
    var parameters = line.Split(' ', 2);
    applicationState.ScaleDataValue = parameters[0];
    applicationState.ScaleDataCRValue = parameters.Length > 1 ? parameters[1] : null;
    EventServiceFactory.EventService.PublishEvent("ScaleDeviceData");
    refreshed.WaitOne(TimeSpan.FromSeconds(3));
}

device.FinalizeDevice();
return 0;

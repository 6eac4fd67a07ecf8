using VelraTro.Security.Hardware.Acrel.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

// Does the platform's part: registers the plug-in, starts it and subscribes the boxes whose
// channels are given on the command line.
var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddAcrel();

using var host = builder.Build();
await host.StartAsync();
await host.Services.GetRequiredService<PowerSubscribeService>().SubscribeAsync(args);
await host.WaitForShutdownAsync();

// Example host: does the VelraTro platform's part for the ValnoRio driver, with the stand-ins of stubs/VelraTro.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.CAP;
using VelraTro.Security.Hardware;
using VelraTro.Security.Hardware.ValnoRio.Controllers;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
// Controllers use Newtonsoft JSON, and ValnoRioController's assembly is added as an application
// part so that MapControllers also maps that controller's routes.
builder.Services.AddControllers().AddNewtonsoftJson().AddApplicationPart(typeof(ValnoRioController).Assembly);
builder.Services.AddSingleton<ICapPublisher, CapPublisher>();
builder.Services.AddSingleton<IScrewNutHandle, ScrewNutHandle>();
builder.Services.AddValnoRio();
string baseUrl = builder.Configuration["ValnoRio:BaseUrl"];
// The named ValnoRio client gets a base address only when ValnoRio:BaseUrl is set; the tests set
// it so that pulls reach the vendor handler.
if (!string.IsNullOrEmpty(baseUrl))
{
    builder.Services.AddHttpClient("ValnoRio", http => http.BaseAddress = new Uri(baseUrl));
}

WebApplication app = builder.Build();
app.MapControllers();
string channel = app.Configuration["ValnoRio:Pull:Channel"];
// Without ValnoRio:Pull:Channel no pull is started; with it, a single pull request for that
// channel and cert is published once the app has started, and that publish is not awaited.
if (!string.IsNullOrEmpty(channel))
{
    app.Lifetime.ApplicationStarted.Register(() => app.Services.GetRequiredService<ICapPublisher>()
        .PublishAsync("PullScrewNutRealtimeByValnoRio", new { channel, cert = app.Configuration["ValnoRio:Pull:Cert"] }));
}
app.Run();

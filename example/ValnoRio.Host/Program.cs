// Example host: does the VelraTro platform's part for the ValnoRio driver, with the stand-ins of stubs/VelraTro.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.CAP;
using VelraTro.Security.Hardware;
using VelraTro.Security.Hardware.ValnoRio.Controllers;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson().AddApplicationPart(typeof(ValnoRioController).Assembly);
builder.Services.AddSingleton<ICapPublisher, CapPublisher>();
builder.Services.AddSingleton<IScrewNutHandle, ScrewNutHandle>();
builder.Services.AddValnoRio();

WebApplication app = builder.Build();
app.MapControllers();
app.Run();

/*
 * Accepts screw-nut readings pushed over an anonymous HTTP POST and turns them into a device
 * record. When that record holds data, it is published on the "WriteScrewNutRealtimeByValnoRio"
 * topic, where the pull subscriber writes it. Any exception is logged and answered with 400.
 * Otherwise the caller gets 200, even when nothing was published.
 */
using System;
using System.Threading.Tasks;
using VelraTro.CAP;
using VelraTro.Swagger;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Hardware.ValnoRio.Controllers
{
    [Hidden]
    [Route("[controller]")]
    [ApiController]
    [AllowAnonymous]
    public class ValnoRioController : ControllerBase
    {
        private readonly ICapPublisher _capPublisher;
        private readonly ILogger _logger;

        public ValnoRioController(ICapPublisher capPublisher, ILogger<ValnoRioController> logger)
        {
            this._capPublisher = capPublisher;
            this._logger = logger;
        }

        [HttpPost("ScrewNut")]
        public async Task<IActionResult> ScrewNutAsync(PushRequest request)
        {
            try
            {
                var screwNutDevice = request.ToScrewNutDevice();
                if (screwNutDevice.HasVal())
                {
                    await this._capPublisher.PublishAsync("WriteScrewNutRealtimeByValnoRio", screwNutDevice);
                }

                return Ok();
            }
            catch (System.Exception e)
            {
                this._logger.LogError(e, e.Message);
                // The request body is not echoed back; the error details exist only in the log.
                return BadRequest();
            }
        }
    }
}

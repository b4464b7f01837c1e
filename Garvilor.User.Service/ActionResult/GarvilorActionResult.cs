/*
 * Single result shape for service calls: an HTTP status that defaults to 200 OK, a message and any
 * payload, plus helpers for two fixed failure results whose messages are in Vietnamese.
 */
using System.Net;

namespace Garvilor.User.Service.ActionResult
{
    public class GarvilorActionResult
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string Message { get; set; }
        public object Data { get; set; }
    }

    public static class GarvilorActionResultUtil
    {
        public static GarvilorActionResult NotFound()
        {
            return new GarvilorActionResult { StatusCode = HttpStatusCode.NotFound, Message = "Không tìm thấy dữ liệu." };
        }

        public static GarvilorActionResult BadRequest()
        {
            return new GarvilorActionResult { StatusCode = HttpStatusCode.BadRequest, Message = "Dữ liệu không hợp lệ." };
        }
    }
}

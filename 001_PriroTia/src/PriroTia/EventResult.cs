using System.Collections.Generic;

namespace PriroTia
{
    /// <summary>
    /// Outcome a handler returns to the host. The factories never leave Data null; a null argument
    /// becomes an empty dictionary.
    /// </summary>
    public class EventResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Dictionary<string, object> Data { get; set; }

        public static EventResult SuccessResult(string message = "", Dictionary<string, object> data = null)
        {
            return new EventResult
            {
                Success = true,
                Message = message,
                Data = data ?? new Dictionary<string, object>()
            };
        }

        public static EventResult FailureResult(string message = "", Dictionary<string, object> data = null)
        {
            return new EventResult
            {
                Success = false,
                Message = message,
                Data = data ?? new Dictionary<string, object>()
            };
        }
    }
} 

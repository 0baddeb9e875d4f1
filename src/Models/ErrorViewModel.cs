/*
 * Holds an error request id; ShowRequestId is true only when it is non-empty.
 */
using System;

namespace Master.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !String.IsNullOrEmpty(RequestId);
    }
}

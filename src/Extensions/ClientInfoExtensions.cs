/*
 * Formats a client's operating system, computer name and MAC address into a multi-line audit
 * comment, with one labelled line per value. Blank or whitespace-only values are skipped, so a
 * client with none of them yields an empty string.
 */
using EVVIVIO.RPA.Contracts.SignalR.Model;
using System.Text;

namespace Master.Extensions
{
    public static class ClientInfoExtensions
    {
        public static string GetAuditCommentString(this ClientInfo clientInfo)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(clientInfo.OperationSystem))
                builder.AppendLine($"Версия операционной системы: {clientInfo.OperationSystem}");
            if (!string.IsNullOrWhiteSpace(clientInfo.ComputerName))
                builder.AppendLine($"Имя компьютера: {clientInfo.ComputerName}");
            if (!string.IsNullOrWhiteSpace(clientInfo.MacAddress))
                builder.AppendLine($"MAC-адрес: {clientInfo.MacAddress}");
            // AppendLine adds Environment.NewLine, so the result ends with a line break whenever
            // any value was present.
            return builder.ToString();
        }
    }
}

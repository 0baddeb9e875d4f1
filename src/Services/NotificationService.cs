/*
 * Sends HTML mail over SMTP and reads unseen mail over IMAP, with connection settings and
 * encrypted passwords read from the Settings table and decrypted through CredentialManager.
 * Outgoing mail goes through GetSmtpClient and NotifyByEmailAsync, which back the
 * process-confirmation and robot-error notices. Incoming mail is read through GetImapClient, then
 * a server-side IMAP search built by ConstructSearchQuery. If the server answers that search with
 * BAD, the code falls back to fetching unseen summaries and filtering them locally. Confirmation
 * replies are found by the JSON that SendProcessConfirmationMail puts into each mailto subject,
 * and then they are marked Seen.
 */
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using Master.SerializationTypes;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net.Mail;
using System.Linq.Expressions;
using MimeKit;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Text.RegularExpressions;
using Master.Services.Validators;
using MailKit.Security;
using System.Web;

namespace Master.Services
{
    /// <summary>
    /// All methods share one database context, obtained once in the constructor, so an instance
    /// should not run two of its async methods at the same time on that context.
    /// </summary>
    public class NotificationService
    {
        /// <summary>
        /// Source of every SMTP, IMAP and notification setting, and of the error logs.
        /// </summary>
        private RobotizationDbContextBase _db;

        /// <summary>
        /// Supplies the secret key and salt used to decrypt stored passwords.
        /// </summary>
        private CredentialManager _credentialManager;

        private ILogger<NotificationService> _logger;

        public NotificationService(DbContextInstance dbContextInstance, CredentialManager credentialManager, ILogger<NotificationService> logger)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _credentialManager = credentialManager;
            _logger = logger;

            // This assignment is process-wide rather than per instance. Every construction
            // replaces the global callback with one that accepts a server certificate only when
            // there are no SSL policy errors. It does not affect MailKit's ImapClient, which
            // validates certificates on its own.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
        }

        /// <summary>
        /// The body is always sent as HTML. Any missing or invalid setting surfaces as the
        /// ArgumentException thrown by GetSmtpClient before anything is sent.
        /// </summary>
        public async Task NotifyByEmailAsync(string senderEmail, string recipientEmail, string subject, string body)
        {
            // GetSmtpClient hands ownership of the client to this method, and the using block
            // disposes it once the message has been sent.
            using (var mailClient = await GetSmtpClient())
            {
                using (var mail = new MailMessage(senderEmail, recipientEmail))
                {
                    mail.Subject = subject;
                    mail.Body = body;
                    mail.IsBodyHtml = true;
                    await mailClient.SendMailAsync(mail);
                }
            }
        }

        /// <summary>
        /// Builds an SmtpClient from one snapshot of all settings. The caller owns the returned
        /// client and must dispose it.
        /// </summary>
        private async Task<SmtpClient> GetSmtpClient()
        {
            // Every setting is loaded in one query, and all lookups below run in memory against
            // this array.
            var settings = await _db.Settings.ToArrayAsync();

            string host = settings.FirstOrDefault(f => f.SettingType == SettingType.SmtpHost)?.Value;
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentException("Smtp host is not specified in the settings", nameof(host));
            }

            var port = settings.FirstOrDefault(f => f.SettingType == SettingType.SmtpPort);
            // A missing row or a non-numeric value both fail TryParse, so for example "25a" throws
            // just as a missing port does.
            if (!int.TryParse(port?.Value, out int intPort))
            {
                throw new ArgumentException("Smtp port is not specified in the settings", nameof(port));
            }

            SettingType smtpUsernameSettingType = SettingType.EmailUsername;
            SettingType smtpPasswordSettingType = SettingType.EmailPassword;
            SettingType enableSslSettingType = SettingType.EnableSsl;

            var useDifferentEmailCredentials = settings.FirstOrDefault(f => f.SettingType == SettingType.UseDifferentEmailCredentials);
            // A missing or unparseable flag leaves diffCredentials false, so the shared Email*
            // settings are used.
            bool.TryParse(useDifferentEmailCredentials?.Value, out bool diffCredentials);

            bool useAnonymousSmtpAuthentication = false;
            // With separate credentials, the username, password and SSL flag come from the Smtp*
            // setting types instead. Only in that mode can anonymous authentication be turned on.
            // Otherwise it stays false and a password is required.
            if (diffCredentials)
            {
                smtpUsernameSettingType = SettingType.SmtpEmailUsername;
                smtpPasswordSettingType = SettingType.SmtpEmailPassword;
                enableSslSettingType = SettingType.SmtpEnableSsl;

                var anonymousSmtpAuthSetting = settings.FirstOrDefault(f => f.SettingType == SettingType.UseAnonymousSmtpAuthentication);
                bool.TryParse(anonymousSmtpAuthSetting?.Value, out useAnonymousSmtpAuthentication);
            }

            // Which SSL flag is read depends on the branch above: EnableSsl for shared
            // credentials, SmtpEnableSsl for separate ones.
            var ssl = settings.FirstOrDefault(f => f.SettingType == enableSslSettingType);
            if (!bool.TryParse(ssl?.Value, out bool usesSsl))
            {
                throw new ArgumentException("Smtp SSL usage flag is not specified in the settings", nameof(usesSsl));
            }

            var smtpUsername = settings.FirstOrDefault(f => f.SettingType == smtpUsernameSettingType);
            string userName = smtpUsername?.Value;
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Smtp username credential is not specified in the settings", nameof(userName));
            }

            var password = settings.FirstOrDefault(f => f.SettingType == smtpPasswordSettingType);
            string encryptedPassword = password?.Value;
            // An empty password is accepted only in anonymous mode. A username is required in both
            // modes, even though anonymous mode never sends it.
            if (string.IsNullOrEmpty(encryptedPassword) && !useAnonymousSmtpAuthentication)
            {
                throw new ArgumentException("Smtp password credential is not specified in the settings", nameof(password));
            }

            // UseDefaultCredentials is false so that the process's Windows identity is never sent,
            // and only the credentials set below are used.
            var mailClient = new SmtpClient(host, intPort)
            {
                UseDefaultCredentials = false,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                EnableSsl = usesSsl
            };

            // In anonymous mode Credentials is never set, so the client connects without
            // authenticating.
            if (!useAnonymousSmtpAuthentication)
            {
                var credentialInfo = await _credentialManager.GetCredentialInfo();
                string decryptedPassword = _credentialManager.DecryptCredential(encryptedPassword, credentialInfo.SecretKey, credentialInfo.Salt);

                // The credential is registered only for this host, port and the LOGIN mechanism,
                // so the client offers it only for that combination.
                var credentialCache = new CredentialCache
                {
                    { host, intPort, "LOGIN", new NetworkCredential(userName, decryptedPassword) }
                };
                mailClient.Credentials = credentialCache;
            }

            return mailClient;
        }

        /// <summary>
        /// Returns null on success, or a message key naming the kind of failure; no exception
        /// escapes. The check sends a real message titled "Connectivity test" from the sender
        /// address to itself. The password here is plain text, unlike the encrypted one in the
        /// settings.
        /// </summary>
        public async Task<string> CheckSmtpConnectivity(string host, int port, bool usesSsl, string userName, string password, bool useAnonymousSmtpAuthentication = false, string smtpEmail = null)
        {
            try
            {
                using (var mailClient = new SmtpClient(host, port)
                {
                    UseDefaultCredentials = false,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    EnableSsl = usesSsl
                })
                {
                    // This mirrors GetSmtpClient: anonymous mode leaves Credentials unset.
                    if (!useAnonymousSmtpAuthentication)
                    {
                        var credentialCache = new CredentialCache
                        {
                            { host, port, "LOGIN", new NetworkCredential(userName, password) }
                        };
                        mailClient.Credentials = credentialCache;
                    }

                    // The test message goes from and to smtpEmail when it is given, else to
                    // userName. For example, userName "bot" with no smtpEmail makes MailMessage
                    // reject "bot" as an address, and that is reported through the catch blocks
                    // below.
                    string fromAddress = userName;
                    if (!string.IsNullOrEmpty(smtpEmail))
                    {
                        fromAddress = smtpEmail;
                    }
                    using (var mail = new MailMessage(fromAddress, fromAddress))
                    {
                        mail.Subject = "Connectivity test";
                        mail.Body = "";
                        mail.IsBodyHtml = true;
                        await mailClient.SendMailAsync(mail);
                    }
                }

            }
            catch (ArgumentException argEx)
            {
                // ArgumentException covers bad constructor input, for example an empty address or
                // an out-of-range port given to SmtpClient. Its derived types land here too, ahead
                // of the generic handlers.
                _logger.LogWarning(argEx, $"Incorrect Smtp Parameters Error");
                return "IncorrectSmtpParametersErrorMessage";
            }
            catch (SmtpException smtpEx)
            {
                _logger.LogWarning(smtpEx, $"An error occured while checking SMTP connectivity");
                return "GenericSmtpErrorMessage";
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"An error occured while checking SMTP connectivity");
                return "GenericSmtpErrorMessage";
            }

            // Null means the test mail was accepted by the server.
            return null;
        }

        /// <summary>
        /// Builds one mailto link per answer; the dictionary key is the path and the value is the
        /// link text. Clicking a link opens a reply to the sender whose subject carries the process
        /// log id and that path. GetConfirmationPathFromEmail later searches for that subject.
        /// </summary>
        public async Task SendProcessConfirmationMail(string recipientEmail, int processLogId, string question, string subject, Dictionary<string, string> answers)
        {
            var senderEmail = await GetSmtpEmailUsernameFromSettings();
            // The link targets the same mailbox that sends the mail, so replies come back where
            // the IMAP reader can find them.
            string head = "mailto:" + senderEmail + "?subject=";
            var linkTags = new List<string>();
            foreach (var answer in answers)
            {
                // Anonymous properties serialize in declaration order, so the subject reads
                // {"processLogId":42,"path":"..."}. The comma right after the id is what
                // GetConfirmationPathFromEmail matches on.
                string hrefValue = JsonConvert.SerializeObject(new { processLogId, path = answer.Key });
                // HtmlEncode turns the JSON quotes into &quot; so the href attribute stays well
                // formed, and the mail client decodes them back. The answer text itself goes in
                // without encoding.
                linkTags.Add($"<a href=\"{head}{HttpUtility.HtmlEncode(hrefValue)}\">{answer.Value}</a>");
            }
            // The question comes first, then each link, separated by blank lines.
            string body = $"{question}<br><br>{string.Join("<br><br>", linkTags)}";

            await NotifyByEmailAsync(senderEmail, recipientEmail, subject, body);
        }

        /// <summary>
        /// Picks the sender address. In separate-credentials mode the order is SmtpEmail, then
        /// SmtpEmailUsername. Otherwise it is Email, then EmailUsername. An empty display address
        /// falls back to the login name.
        /// </summary>
        public async Task<string> GetSmtpEmailUsernameFromSettings()
        {
            SettingType[] relatedSettingTypes = new[]
            {
                SettingType.UseDifferentEmailCredentials,
                SettingType.EmailUsername,
                SettingType.SmtpEmailUsername,
                SettingType.Email,
                SettingType.SmtpEmail
            };
            // Only the five settings that can decide the answer are loaded.
            var settings = await _db.Settings.Where(w => relatedSettingTypes.Contains(w.SettingType)).ToArrayAsync();

            var useDifferentEmailCredentials = settings.FirstOrDefault(f => f.SettingType == SettingType.UseDifferentEmailCredentials);
            // The flag counts only when the row exists and parses to true; "yes" or a missing row
            // take the shared-credentials path.
            if ((useDifferentEmailCredentials != null && bool.TryParse(useDifferentEmailCredentials.Value, out bool useDifferentCredentials)) && useDifferentCredentials)
            {
                var smtpEmail = settings.FirstOrDefault(f => f.SettingType == SettingType.SmtpEmail);
                if (smtpEmail != null && !string.IsNullOrEmpty(smtpEmail.Value))
                {
                    return smtpEmail.Value;
                }

                // First, unlike FirstOrDefault, throws InvalidOperationException when the fallback
                // row is absent.
                var smtpEmailUsername = settings.First(f => f.SettingType == SettingType.SmtpEmailUsername);
                return smtpEmailUsername.Value;
            }

            // Shared-credentials path: a non-empty Email setting wins over the login username.
            var email = settings.FirstOrDefault(f => f.SettingType == SettingType.Email);
            if (email != null && !string.IsNullOrEmpty(email.Value))
            {
                return email.Value;
            }

            // As above, a missing EmailUsername row makes First throw.
            var emailUsername = settings.First(f => f.SettingType == SettingType.EmailUsername);
            return emailUsername.Value;
        }

        /// <summary>
        /// Returns an ImapClient that is already connected and authenticated. The caller owns it
        /// and must disconnect and dispose it. Each setting is read with its own query, and there
        /// is no anonymous mode: a password is always required.
        /// </summary>
        public async Task<ImapClient> GetImapClient()
        {
            var host = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.ImapHost);
            if (string.IsNullOrEmpty(host?.Value))
            {
                throw new ArgumentException("Imap host is not specified in the settings", nameof(host));
            }

            var port = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.ImapPort);
            if (!int.TryParse(port?.Value, out int intPort))
            {
                throw new ArgumentException("Imap port is not specified in the settings", nameof(port));
            }

            SettingType imapUsernameSettingType = SettingType.EmailUsername;
            SettingType imapPasswordSettingType = SettingType.EmailPassword;
            SettingType imapEnableSslSettingType = SettingType.EnableSsl;

            // This is the same switch as for SMTP, but it selects the Imap* credential and SSL
            // settings.
            var useDifferentEmailCredentials = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.UseDifferentEmailCredentials);
            bool.TryParse(useDifferentEmailCredentials?.Value, out bool diffCredentials);
            if (diffCredentials)
            {
                imapUsernameSettingType = SettingType.ImapEmailUsername;
                imapPasswordSettingType = SettingType.ImapEmailPassword;
                imapEnableSslSettingType = SettingType.ImapEnableSsl;
            }

            var username = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == imapUsernameSettingType);
            string userName = username?.Value;
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Email username credential is not specified in the settings", nameof(userName));
            }

            var password = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == imapPasswordSettingType);
            string encryptedPassword = password?.Value;
            if (string.IsNullOrEmpty(encryptedPassword))
            {
                throw new ArgumentException("Email password credential is not specified in the settings", nameof(password));
            }

            var ssl = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == imapEnableSslSettingType);
            if (!bool.TryParse(ssl?.Value, out bool usesSsl))
            {
                throw new ArgumentException("SSL usage flag is not specified in the settings", nameof(usesSsl));
            }

            // The stored password is decrypted only after every setting has passed its check.
            var credentialInfo = await _credentialManager.GetCredentialInfo();
            string decryptedPassword = _credentialManager.DecryptCredential(encryptedPassword, credentialInfo.SecretKey, credentialInfo.Salt);

            var client = new ImapClient();
            // The third argument is a bool, so true asks for SSL on connect and false for no SSL
            // at the connection level.
            await client.ConnectAsync(host.Value, intPort, usesSsl);
            await client.AuthenticateAsync(userName, decryptedPassword);

            return client;
        }

        /// <summary>
        /// Returns null on success, or a message key for the kind of failure; exceptions are
        /// logged, not rethrown. The password is plain text here.
        /// </summary>
        public async Task<string> CheckImapConnectivity(string host, int port, bool usesSsl, string userName, string password)
        {
            try
            {
                using (var client = new ImapClient())
                {
                    await client.ConnectAsync(host, port, usesSsl);
                    await client.AuthenticateAsync(userName, password);
                    // Disconnecting with true sends LOGOUT, so the test leaves no open session on
                    // the server.
                    await client.DisconnectAsync(true);
                }

            }
            catch (ArgumentException argEx)
            {
                _logger.LogWarning(argEx, $"Incorrect Imap Parameters Error");
                return "IncorrectImapParametersErrorMessage";
            }
            catch (AuthenticationException authEx)
            {
                // AuthenticationException is the MailKit.Security type, which MailKit throws for
                // rejected credentials. It is kept apart so a wrong password gets its own message
                // key.
                _logger.LogWarning(authEx, "Authentification Error");
                return "ImapAuthenticationErrorMessage";
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"An error occured while checking IMAP connectivity");
                return "GenericImapErrorMessage";
            }

            // Null means connect, login and logout all succeeded.
            return null;
        }

        /// <summary>
        /// Returns (sender address, path) from the first unseen reply whose subject holds the JSON
        /// from SendProcessConfirmationMail, or null if there is none. The inbox must already be
        /// open with write access, because the matched message is flagged Seen. That flag keeps it
        /// out of later NotSeen searches.
        /// </summary>
        public async Task<KeyValuePair<string, string>?> GetConfirmationPathFromEmail(IMailFolder inbox, int processLogId)
        {
            // The trailing comma anchors the id, so for id 12 the text "processLogId":12, does not
            // match a subject for id 123.
            var subjectFilterValue = $"\"processLogId\":{processLogId},";
            var searchQuery = SearchQuery.NotSeen.And(SearchQuery.SubjectContains(subjectFilterValue));
            KeyValuePair<string, string>? result = null;
            UniqueId targetMessageId = new();
            MimeKit.MimeMessage targetMessage = null;
            try
            {
                // When several messages match, only the first UID returned by the search is used.
                IList<UniqueId> searchResult = await inbox.SearchAsync(searchQuery);
                if (searchResult.Count > 0)
                {
                    targetMessageId = searchResult[0];
                    targetMessage = inbox.GetMessage(targetMessageId);
                }
            }
            catch (ImapCommandException ex)
            {
                // A BAD response means the server rejected the search itself. The same subject
                // filter is then applied locally, where it is compared in lower case. Any other
                // command failure is rethrown.
                if (ex.Response == ImapCommandResponse.Bad)
                {
                    var imapFilterParameters = new List<EmailMonitoringFilterParameter>() {
                    new EmailMonitoringFilterParameter
                    {
                        FilterName = "SubjectContains",
                        FilterValue = subjectFilterValue
                    }};
                    var filterResult = await GetEmailMessageWithClientSideFilters(inbox, imapFilterParameters, default);
                    if (filterResult.HasValue)
                    {
                        targetMessageId = filterResult.Value.Key;
                        targetMessage = filterResult.Value.Value;
                    }
                }
                else
                {
                    throw;
                }
            }

            if (targetMessage != null)
            {
                // JObject.Parse needs the subject to hold just the JSON text. The sender is the
                // first From mailbox.
                JObject subjectJson = JObject.Parse(targetMessage.Subject);
                string senderAddress = targetMessage.From.Mailboxes.First().Address;
                string path = subjectJson["path"].Value<string>();
                result = new KeyValuePair<string, string>(senderAddress, path);
                // Only a message that was matched and parsed gets flagged Seen, so a parse failure
                // above leaves it unseen.
                await inbox.AddFlagsAsync(targetMessageId, MessageFlags.Seen, silent: false);
            }
            return result;
        }

        /// <summary>
        /// Opens the named folder, or Inbox when the name is null or empty. It returns the first
        /// unseen message that passes the filters as EmailMessageData, or null. The IMAP connection
        /// is opened and closed within this call.
        /// </summary>
        public async Task<EmailMessageData> GetEmailMessage(string mailFolderName, bool markAsRead, List<EmailMonitoringFilterParameter> filterParameters,
            CancellationToken cancellationToken = default)
        {
            Master.SerializationTypes.EmailMessageData result = null;
            using (var client = await GetImapClient())
            {
                IMailFolder mailFolder;
                if (!string.IsNullOrEmpty(mailFolderName))
                {
                    mailFolder = await client.GetFolderAsync(mailFolderName, cancellationToken);
                }
                else
                {
                    mailFolder = client.Inbox;
                }
                // ReadWrite access is needed so that markAsRead can set the Seen flag.
                await mailFolder.OpenAsync(FolderAccess.ReadWrite);

                KeyValuePair<UniqueId, MimeMessage>? messageData = null;
                try
                {
                    messageData = await GetEmailMessageWithSearchQuery(mailFolder, filterParameters, cancellationToken);
                }
                catch (ImapCommandException ex)
                {
                    // The server's BAD answer to the built query triggers the client-side
                    // filtering path. Other IMAP errors propagate.
                    if (ex.Response == ImapCommandResponse.Bad)
                    {
                        messageData = await GetEmailMessageWithClientSideFilters(mailFolder, filterParameters, cancellationToken);
                    }
                    else
                    {
                        throw;
                    }
                }

                if (messageData != null)
                {
                    // The body prefers the plain-text part and uses HTML only when there is none.
                    // Address lists are joined with "; ", so two senders become "a@x; b@y".
                    result = new EmailMessageData
                    {
                        Subject = messageData.Value.Value.Subject,
                        MessageBody = messageData.Value.Value.TextBody ?? messageData.Value.Value.HtmlBody,
                        Senders = string.Join(separator: "; ", messageData.Value.Value.From.Mailboxes.Select(s => s.Address)),
                        Receivers = string.Join(separator: "; ", messageData.Value.Value.To.Mailboxes.Select(s => s.Address)),
                        CopiedTo = string.Join(separator: "; ", messageData.Value.Value.Cc.Mailboxes.Select(s => s.Address))
                    };

                    // The flag is set on the chosen message only, and only when the caller asks
                    // for it.
                    if (markAsRead)
                    {
                        await mailFolder.AddFlagsAsync(messageData.Value.Key, MessageFlags.Seen, silent: false, cancellationToken);
                    }
                }

                // This logs out cleanly before the using block disposes the client.
                await client.DisconnectAsync(true);
            }

            return result;
        }

        /// <summary>
        /// Runs the server-side search. When AttachmentsContain filters are present, it also checks
        /// each candidate's body structure on the client. Returns the UID and full message, or null
        /// when nothing matches.
        /// </summary>
        private async Task<KeyValuePair<UniqueId, MimeMessage>?> GetEmailMessageWithSearchQuery(IMailFolder mailFolder, List<EmailMonitoringFilterParameter> filterParameters, CancellationToken cancellationToken)
        {
            UniqueId? messageId = null;
            SearchQuery query = ConstructSearchQuery(filterParameters);
            IList<UniqueId> searchResult = await mailFolder.SearchAsync(query, cancellationToken: cancellationToken);
            if (searchResult.Count > 0)
            {
                // Attachment masks can't be sent in the IMAP query, so ConstructSearchQuery skips
                // them and they are checked here.
                IEnumerable<EmailMonitoringFilterParameter> attachmentsFilterParameters =
                    filterParameters.Where(w => w.FilterName == "AttachmentsContain");
                if (attachmentsFilterParameters.Count() > 0)
                {
                    // The Select is lazy, so each mask's Regex is rebuilt every time fileMasks is
                    // enumerated in the loop below.
                    var fileMasks = attachmentsFilterParameters.Select(s => GetRegexFromFileMask(s.FilterValue));
                    var checkAttachmentsQuery = MessageSummaryItems.UniqueId
                                                | MessageSummaryItems.BodyStructure;
                    var metadata = await mailFolder.FetchAsync(searchResult, checkAttachmentsQuery);
                    foreach (var meta in metadata)
                    {
                        var messageAttachments = meta.BodyParts.Where(w => w.IsAttachment).ToArray();
                        // Every mask must match at least one attachment name. For example, masks
                        // *.pdf and *.xlsx pass a message with a.pdf and b.xlsx. The loop does not
                        // break, so the last matching summary in fetch order is chosen.
                        if (fileMasks.All(mask => messageAttachments.Any(a => mask.IsMatch(a.FileName))))
                        {
                            messageId = meta.UniqueId;
                        }
                    }
                }
                else
                {
                    // Without attachment masks, the first UID returned by the search is chosen.
                    messageId = searchResult[0];
                }
            }

            if (messageId != null)
            {
                UniqueId key = messageId.Value;
                MimeMessage value = await mailFolder.GetMessageAsync(messageId.Value, cancellationToken);
                return new KeyValuePair<UniqueId, MimeMessage>(key, value);
            }
            return null;
        }

        /// <summary>
        /// Fallback for servers that reject the built query. It fetches every unseen message's UID
        /// and headers, then narrows the list by applying each filter in turn, so all filters must
        /// hold. Unknown filter names are ignored.
        /// </summary>
        private async Task<KeyValuePair<UniqueId, MimeMessage>?> GetEmailMessageWithClientSideFilters(IMailFolder mailFolder, List<EmailMonitoringFilterParameter> filterParameters, CancellationToken cancellationToken)
        {
            // Headers are always fetched for the text filters. The date and body-structure items
            // are added only when a filter needs them, to keep the fetch small.
            var fetchOptions = MessageSummaryItems.UniqueId | MessageSummaryItems.Headers;
            if (filterParameters.Any(a => a.FilterName == "SentSince") || filterParameters.Any(a => a.FilterName == "SentBefore"))
            {
                fetchOptions |= MessageSummaryItems.InternalDate;
            }

            if (filterParameters.Any(a => a.FilterName == "AttachmentsContain"))
            {
                fetchOptions |= MessageSummaryItems.BodyStructure;
            }

            // Only unseen messages are candidates, the same as with the server-side query.
            IList<UniqueId> messageIds = await mailFolder.SearchAsync(SearchQuery.NotSeen, cancellationToken);
            IList<IMessageSummary> fetchResult = await mailFolder.FetchAsync(messageIds, fetchOptions, cancellationToken);

            // MessageContains needs the full body, so it is left for a second pass over the
            // survivors.
            foreach (var param in filterParameters.Where(w => w.FilterName != "MessageContains"))
            {
                if (param.FilterName == "FromContains")
                {
                    // Header filters here are case-insensitive substring matches on the raw header
                    // value. A message lacking the header is dropped.
                    fetchResult = fetchResult
                        .Where(w => w.Headers["From"] != null && w.Headers["From"].ToLower().Contains(param.FilterValue.ToLower())).ToList();
                }
                else if (param.FilterName == "ToContains")
                {
                    fetchResult = fetchResult
                        .Where(w => w.Headers["To"] != null && w.Headers["To"].ToLower().Contains(param.FilterValue.ToLower())).ToList();
                }
                else if (param.FilterName == "CcContains")
                {
                    fetchResult = fetchResult
                        .Where(w => w.Headers["Cc"] != null && w.Headers["Cc"].ToLower().Contains(param.FilterValue.ToLower())).ToList();
                }
                else if (param.FilterName == "SubjectContains")
                {
                    fetchResult = fetchResult
                        .Where(w => w.Headers["Subject"] != null && w.Headers["Subject"].ToLower().Contains(param.FilterValue.ToLower())).ToList();
                }
                else if (param.FilterName == "SentSince")
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it can't read. SentSince keeps messages dated at or after the value.
                    DateTime sentSinceDate = DateTime.Parse(param.FilterValue);
                    fetchResult = fetchResult
                        .Where(w => w.Date >= sentSinceDate).ToList();
                }
                else if (param.FilterName == "SentBefore")
                {
                    DateTime sentBeforeDate = DateTime.Parse(param.FilterValue);
                    // SentBefore is exclusive: a message dated exactly at the value is dropped.
                    fetchResult = fetchResult
                        .Where(w => w.Date < sentBeforeDate).ToList();
                }
                else if (param.FilterName == "AttachmentsContain")
                {
                    // Each AttachmentsContain filter must match at least one attachment, so two
                    // masks require both.
                    var fileMask = param.FilterValue;
                    Regex mask = GetRegexFromFileMask(fileMask);
                    fetchResult = fetchResult
                        .Where(w => w.BodyParts.Where(b => b.IsAttachment)
                            .Any(a => mask.IsMatch(a.FileName))).ToList();
                }
            }

            KeyValuePair<UniqueId, MimeMessage>? messageData = null;
            // Body filters are case-sensitive substring checks. Each value may match in either the
            // text or the HTML body, and every value must match.
            IEnumerable<EmailMonitoringFilterParameter> messageContainsParameters = filterParameters.Where(w => w.FilterName == "MessageContains");
            if (messageContainsParameters.Count() > 0)
            {
                foreach (UniqueId uid in fetchResult.Select<IMessageSummary, UniqueId>(s => s.UniqueId))
                {
                    var fullMessage = await mailFolder.GetMessageAsync(uid, cancellationToken);
                    // Messages are downloaded one at a time, and the loop stops at the first that
                    // passes, so later candidates are never fetched.
                    if (messageContainsParameters.All(a => (fullMessage.TextBody != null && fullMessage.TextBody.Contains(a.FilterValue))
                                                            || (fullMessage.HtmlBody != null && fullMessage.HtmlBody.Contains(a.FilterValue))))
                    {
                        messageData = new KeyValuePair<UniqueId, MimeMessage>(uid, fullMessage);
                        break;
                    }
                }
            }
            else if (fetchResult.Any())
            {
                // With no body filters, the first surviving summary is downloaded and returned.
                UniqueId uid = fetchResult[0].UniqueId;
                MimeMessage fullMessage = await mailFolder.GetMessageAsync(fetchResult[0].UniqueId, cancellationToken);
                messageData = new KeyValuePair<UniqueId, MimeMessage>(uid, fullMessage);
            }

            return messageData;
        }

        /// <summary>
        /// Builds a server-side IMAP query that always includes NotSeen and ANDs one term per known
        /// filter. Unknown names add nothing.
        /// </summary>
        private SearchQuery ConstructSearchQuery(List<EmailMonitoringFilterParameter> filterParameters)
        {
            // Starting from NotSeen keeps messages already processed and flagged Seen out of every
            // result.
            SearchQuery query = SearchQuery.NotSeen;
            foreach (EmailMonitoringFilterParameter param in filterParameters)
            {
                if (param.FilterName == "FromContains")
                {
                    query = query.And(SearchQuery.FromContains(param.FilterValue));
                }
                else if (param.FilterName == "ToContains")
                {
                    query = query.And(SearchQuery.ToContains(param.FilterValue));
                }
                else if (param.FilterName == "CcContains")
                {
                    query = query.And(SearchQuery.CcContains(param.FilterValue));
                }
                else if (param.FilterName == "SubjectContains")
                {
                    query = query.And(SearchQuery.SubjectContains(param.FilterValue));
                }
                else if (param.FilterName == "MessageContains")
                {
                    query = query.And(SearchQuery.MessageContains(param.FilterValue));
                }
                else if (param.FilterName == "SentSince")
                {
                    // DateTime.Parse throws FormatException on an unreadable value, which surfaces
                    // to the caller rather than as an IMAP BAD response.
                    query = query.And(SearchQuery.SentSince(DateTime.Parse(param.FilterValue)));
                }
                else if (param.FilterName == "SentBefore")
                {
                    query = query.And(SearchQuery.SentBefore(DateTime.Parse(param.FilterValue)));
                }
                // for AttachmentsContain client filtering is applied
            }

            return query;
        }

        /// <summary>
        /// Turns a wildcard mask into an anchored, case-insensitive regex. Dots are escaped first,
        /// so the dots added for * and ? stay wildcards. For example, "*.pdf" becomes "^.*[.]pdf$"
        /// and "report?.xls" becomes "^report.[.]xls$".
        /// </summary>
        private Regex GetRegexFromFileMask(string fileMask)
        {
            return new Regex("^" +
                (fileMask)
                .Replace(".", "[.]")
                .Replace("*", ".*")
                .Replace("?", ".") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A missing row means false. A row whose value is not "true" or "false" in any case makes
        /// bool.Parse throw FormatException.
        /// </summary>
        public async Task<bool> IsRobotErrorNotificationUsed()
        {
            var setting = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.NotifyAboutRobotErrors);
            return setting != null && bool.Parse(setting.Value);
        }

        /// <summary>
        /// Finds the newest Error-level log for the task history entry and mails its text from the
        /// sender address back to that same address.
        /// </summary>
        public async Task NotifyAboutRobotErrorByEmail(int taskHistoryId)
        {
            Logs lastErrorLog = await _db.Logs
                .Where(w => w.TaskHistoryID == taskHistoryId && w.Level == Master.Models.LogLevel.Error)
                .OrderByDescending(o => o.Time)
                .FirstOrDefaultAsync();

            var senderEmail = await GetSmtpEmailUsernameFromSettings();
            // The subject carries the task history id, so each notice can be traced to its run.
            await NotifyByEmailAsync(senderEmail, senderEmail, $"Robot error. Task history id: {taskHistoryId}", lastErrorLog.Message);
        }
    }
}

/*
 * Lets a user who holds edit permission on a queue change a draft queue item's form values and
 * attachments, then save it either as a draft or as a New item. Initialization loads the item,
 * checks the permission and the Draft status, deserializes the item's JSON form data into Data and
 * loads the stored attachments. Attachment edits are only staged at first: uploads become randomly
 * named temp files tracked in needAddAttachmentFiles, and removals collect in
 * needRemovingAttachmentFiles. ApplyChanges sends both kinds to the attachment service before it
 * updates the item itself. Dispose deletes the temp files that are still staged, and
 * BuildRenderTree draws nothing until _canEdit is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Master.Pages.Layout.PageLayoutComponents;
using Master.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.DraftQueueItemEditModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages
{
    [Authorize]
    [Microsoft.AspNetCore.Components.Route("/QueueItems/Edit/{queueItemId:int}")] 
    public class QueueItemEdit : ComponentBase, IDisposable
    {
        /// <summary>
        /// Per-file upload cap of 1,073,741,824 bytes, passed to OpenReadStream. The same value
        /// goes through CalculateFileSize for the error text: it is not below 1024 or 1,048,576, so
        /// it is divided twice by 1024 and shows as "1024" with the megabyte label.
        /// </summary>
        const int MaxSizeFileUloadInBytes = 1024 * 1024 * 1024; //1 GB

        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }

        [Inject]
        private IDataQueuesService QueuesService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IQueueItemAttachmentFileService QueueItemAttachmentFileService { get; set; }

        [Inject]
        private IHostEnvironment Env { get; set; }

        [Inject]
        private IAuthorizationService AuthorizationService { get; set; }

        [Inject]
        AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private IAuditService AuditService { get; set; }

        /// <summary>
        /// Bound from the {queueItemId:int} route segment, so only integer ids reach this page.
        /// </summary>
        [Parameter]
        public int QueueItemId { get; set; }

        /// <summary>
        /// Form fields of the draft, deserialized from _queueItem.Data. Null when the JSON could
        /// not be read; the form rows are then hidden and SaveNew does nothing.
        /// </summary>
        List<DraftQueueItem> Data { get; set; }

        [Inject]
        IFileVersionProvider FileVersionProvider { get; set; }
        private DataQueueItem _queueItem;

        /// <summary>
        /// Attachments already stored for the item, as loaded at initialization; it is not modified
        /// afterwards.
        /// </summary>
        private List<DataQueueItemAttachmentFile> originalAttachmentFiles = [];
        /// <summary>
        /// Staged uploads: each new attachment entity, which is not stored yet, mapped to the name
        /// of its temp file inside _tempFileDirectory.
        /// </summary>
        private Dictionary<DataQueueItemAttachmentFile, string> needAddAttachmentFiles = [];
        /// <summary>
        /// Stored attachments the user removed; they are deleted through the service only when the
        /// item is saved.
        /// </summary>
        private List<DataQueueItemAttachmentFile> needRemovingAttachmentFiles = [];
        private string _tempFileDirectory = string.Empty;

        private string _errorMessage;

        /// <summary>
        /// Set only after both the permission check and the Draft check pass, so a redirected user
        /// never sees the form rendered.
        /// </summary>
        private bool _canEdit;

        private bool showProgressBar;
        private decimal progressPercent;
        /// <summary>
        /// Created for each upload batch in LoadFiles and cancelled from the progress popup's
        /// Cancel button while files are being read.
        /// </summary>
        private CancellationTokenSource tokenSource = null;
        /// <summary>
        /// Captured at initialization so its name can be written into the audit records for added
        /// files.
        /// </summary>
        ClaimsPrincipal User { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            User = authState.User;
            _queueItem = await QueuesService.GetQueueItemAsync(QueueItemId);
            // Authorization is checked against the item's queue as the resource, with the
            // QueueItem_Edit permission as the requirement.
            var authorizationResult = await AuthorizationService.AuthorizeAsync(authState.User, _queueItem.Queue, new PermissionRequirement(PermissionEnum.QueueItem_Edit.ToString()));
            if (!authorizationResult.Succeeded)
            {
                NavigationManager.NavigateTo("/Error/Forbidden", false, false);
                return;
            }
            // Only Draft items can be edited here; every other status gets the same forbidden
            // redirect.
            if (_queueItem.Status != QueueItemStatus.Draft)
            {
                NavigationManager.NavigateTo("/Error/Forbidden", false, false);
                return;
            }

            _canEdit = true;

            // Invalid JSON only sets the error message. The page still shows attachments and the
            // save buttons, and SaveDraft then leaves the stored JSON unchanged.
            try
            {
                Data = JsonSerializer.Deserialize<List<DraftQueueItem>>(_queueItem.Data);
            }
            catch
            {
                _errorMessage = Localizer[nameof(SharedResource.DraftQueueItemFormDataIsInvalid)];
            }

            var attachmentFiles = await QueueItemAttachmentFileService.GetAttachmentFilesAsync(QueueItemId);
            // A null result is treated as no attachments, so the Except and Union calls later
            // always have a list to work on.
            originalAttachmentFiles = attachmentFiles != null
                ? attachmentFiles
                : [];

            // The temp folder sits under wwwroot, which matches the relative
            // "tempAttachmentFiles/" link used to download staged files.
            _tempFileDirectory = Path.Combine(Env.ContentRootPath, "wwwroot", "tempAttachmentFiles");
            if (!Directory.Exists(_tempFileDirectory))
            {
                Directory.CreateDirectory(_tempFileDirectory);
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Keeps the Draft status. It writes the edited values back as JSON, when there are any,
        /// and then saves the item and its attachments.
        /// </summary>
        private Task SaveDraft()
        {
            UpdateQueueItem();
            return ApplyChanges();
        }

        /// <summary>
        /// Order: serialize the fields, pass them as input data, set the status to New on the
        /// in-memory item, then save. Without readable form data the call returns at once and
        /// nothing is saved.
        /// </summary>
        private Task SaveNew()
        {
            if (Data == null)
            {
                return Task.CompletedTask;
            }
            UpdateQueueItem();
            UpdateInputData();
            _queueItem.Status = QueueItemStatus.New; ;
            return ApplyChanges();
        }

        void UpdateQueueItem()
        {
            if (Data != null)
            {
                _queueItem.Data = JsonSerializer.Serialize(Data);
            }
        }

        void UpdateInputData()
        {
            // Builds an Id-to-value map of the fields, with values boxed as object. ToDictionary
            // throws on duplicate Ids, so each field Id must be unique.
            var dictInputData = Data.ToDictionary(data => data.Id, data => (object)data.Value);
            _queueItem.UpdateInputData(dictInputData);
        }

        /// <summary>
        /// Attachment deletions and uploads run before the item update. On success the error is
        /// cleared and a forced reload opens the queue's index page. A ConcurrentUpdateException
        /// shows the changed-by-another-user text, and any other failure shows the generic update
        /// error.
        /// </summary>
        async Task ApplyChanges()
        {
            try
            {
                await UpdateAttachmnetFiles();
                await QueuesService.UpdateQueueItem(_queueItem);
                _errorMessage = string.Empty;
                NavigationManager.NavigateTo($"/QueueItems/Index/{_queueItem.DataQueueId}", true);
            }
            catch (ConcurrentUpdateException)
            {
                _errorMessage = Localizer[nameof(SharedResource.QueueItemAlreadyChangedByOtherUser)];
            }
            catch
            {
                _errorMessage = Localizer[nameof(SharedResource.QueueItemUpdateError)];
            }
        }

        /// <summary>
        /// Reads up to 10 selected files into temp files and reports progress in the popup. Files
        /// whose full name is already shown are skipped and listed in the error message.
        /// </summary>
        private async Task LoadFiles(InputFileChangeEventArgs e)
        {
            using (tokenSource = new CancellationTokenSource())
            {
                List<string> exsistFiles = [];

                try
                {
                    progressPercent = 0;
                    showProgressBar = true;
                    _errorMessage = string.Empty;

                    // GetMultipleFiles(10) throws InvalidOperationException when more than 10
                    // files are selected; that is caught below as the max-count error.
                    var totalSize = e.GetMultipleFiles(10).Select(f => f.Size).Sum();

                    int totalRead = 0;
                    var addTempFiles = new Dictionary<DataQueueItemAttachmentFile, string>();
                    foreach (var browserFile in e.GetMultipleFiles(10))
                    {
                        // Recomputed for each file: the stored attachments, minus those marked for
                        // removal, plus the staged uploads. This is the same set the attachment
                        // table shows.
                        var existFiles = originalAttachmentFiles
                            .Except(needRemovingAttachmentFiles)
                            .Union(needAddAttachmentFiles.Keys);

                        // Matching is by name with extension. A skipped file's size is taken out
                        // of totalSize so progress can still reach 100%. For example, with 30 MB
                        // and 10 MB files where the second is a duplicate, totalSize drops to 30
                        // MB, and 15 MB read gives 0.5.
                        if (existFiles.Any(af => af.NameWithExtension == browserFile.Name))
                        {
                            exsistFiles.Add("\"" + browserFile.Name + "\"");
                            totalSize -= browserFile.Size;
                        }
                        else
                        {
                            // The name is split on the last dot: "report.final.pdf" gives Name
                            // "report.final" and FileExtension "pdf", after the leading dot is
                            // trimmed.
                            var attachmentFile = new DataQueueItemAttachmentFile
                            {
                                Name = Path.GetFileNameWithoutExtension(browserFile.Name),
                                FileExtension = Path.GetExtension(browserFile.Name).TrimStart('.'),
                                Size = browserFile.Size
                            };

                            // A random name keeps temp files from colliding with each other or
                            // with the user's original name.
                            var tempFileName = Path.GetRandomFileName();
                            var tempFilePath = Path.Combine(_tempFileDirectory, tempFileName);
                            await using var fs = new FileStream(tempFilePath, FileMode.Create);

                            // The stream throws IOException once more than the cap is read, which
                            // is caught below with the size message.
                            await using var readStream = browserFile.OpenReadStream(MaxSizeFileUloadInBytes, tokenSource.Token);
                            int read;
                            var buffer = new byte[1024 * 50]; //50 KB
                            // Copies in 50 KB chunks. After each chunk, progress is set to the
                            // fraction totalRead / totalSize, from 0 to 1, and the component
                            // re-renders so the popup bar moves.
                            while ((read = await readStream.ReadAsync(buffer)) != 0)
                            {
                                totalRead += read;
                                await fs.WriteAsync(buffer, 0, read, tokenSource.Token);
                                progressPercent = decimal.Divide(totalRead, totalSize);
                                StateHasChanged();
                            }

                            addTempFiles.Add(attachmentFile, tempFileName);
                        }
                    }

                    // The batch is merged into the staged set only after every file in it was
                    // read, so an exception leaves the staged set as it was before this selection.
                    foreach (var (key, value) in addTempFiles) {
                        needAddAttachmentFiles.Add(key, value);
                    }
                }
                catch (InvalidOperationException)
                {
                    _errorMessage = Localizer[nameof(SharedResource.MaxCountFileUploadException)];
                }
                catch (IOException)
                {
                    _errorMessage = $"{Localizer[nameof(SharedResource.MaxSizeFileUploadException)]} {CalculateFileSize(MaxSizeFileUloadInBytes)}";
                }
                finally
                {
                    // Hides the popup whether the batch succeeded or failed.
                    showProgressBar = false;
                }

                // A duplicate list replaces any earlier message from this call. Aggregate joins
                // the quoted names, for example "\"a.txt\", \"b.txt\"".
                if (exsistFiles.Count != 0)
                {
                    var existsFileNames = exsistFiles.Aggregate((result, file) => result + ", " + file);
                    _errorMessage = $"{Localizer[nameof(SharedResource.FileAlreadyAttachmentErrorMessage)]} {existsFileNames}";
                }
            }
        }

        /// <summary>
        /// Cancels the token given to the read stream and to the temp file writes, and hides the
        /// popup.
        /// </summary>
        private void CancelLoadFiles()
        {
            tokenSource.Cancel();
            showProgressBar = false;
        }

        /// <summary>
        /// Runs deletions first, by the stored attachment Id. Then each staged temp file is opened
        /// and uploaded under its name with extension, and an audit record is written with the id
        /// the service returns.
        /// </summary>
        private async Task UpdateAttachmnetFiles()
        {
            foreach (var needRemovingFile in needRemovingAttachmentFiles) {
                await QueueItemAttachmentFileService.DeleteAttachmentFileFromQueueItemAsync(QueueItemId, needRemovingFile.Id);
            }

            foreach (var (fileToAdd, fileTempName) in needAddAttachmentFiles) {
                await using var tempFileStream = new FileStream(Path.Combine(_tempFileDirectory, fileTempName), FileMode.Open);
                var addedFileId = await QueueItemAttachmentFileService.AddFileToQueueItemAsync(QueueItemId, fileToAdd.NameWithExtension, tempFileStream);
                await AuditService.AddAuditRecord(User.Identity?.Name, LoggableAction.Edit, Sections.QueueItem,
                    QueueItemId.ToString(), $"File with ID:'{addedFileId}' was added to element with ID:{QueueItemId} of queue", "", "");
            }
        }

        /// <summary>
        /// Picks a unit by threshold and rounds to two decimals. For example, 512 gives "512"
        /// bytes, 1536 gives 1.5 KB, and 5,242,880 gives 5 MB.
        /// </summary>
        private string CalculateFileSize(long fileSize)
        {
            var calculatedFileSize = fileSize switch
            {
                _ when fileSize < 1024 => $"{fileSize} {Localizer[nameof(SharedResource.FileSizeByte)]}",
                _ when fileSize < 1024 * 1024 => $"{Math.Round(fileSize / 1024.0, 2)} {Localizer[nameof(SharedResource.FileSizeKiloByte)]}",
                _ => $"{Math.Round(fileSize / 1024.0 / 1024.0, 2)} {Localizer[nameof(SharedResource.FileSizeMegaByte)]}",
            };
            return calculatedFileSize;
        }

        /// <summary>
        /// A staged upload loses its temp file and leaves the staged map at once. A stored
        /// attachment is only marked here, and its deletion happens at save.
        /// </summary>
        private void RemoveAttachmentFile(DataQueueItemAttachmentFile file)
        {
            if (needAddAttachmentFiles.ContainsKey(file))
            {
                File.Delete(Path.Combine(_tempFileDirectory, needAddAttachmentFiles[file]));
                needAddAttachmentFiles.Remove(file);
            }
            else
            {
                needRemovingAttachmentFiles.Add(file);
            }
        }

        /// <summary>
        /// Deletes the temp files still in the staged map. This covers leaving without saving, and
        /// also the reload after a save, when those files were already uploaded.
        /// </summary>
        public void Dispose()
        {
            foreach (var addedTempFilePath in needAddAttachmentFiles.Values)
            {
                var tempFilePath = Path.Combine(_tempFileDirectory, addedTempFilePath);
                File.Delete(tempFilePath);
            }
        }

        /// <summary>
        /// Markup is built by hand. Each sequence number is a fixed constant for its place in the
        /// code, so the rows that loops produce reuse the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_canEdit)
            {
                return;
            }

            builder.OpenComponent<EditPageHeader>(0);
            builder.AddComponentParameter(1, "Title", Localizer["DraftQueueItem"].Value);
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "page-content");

            builder.OpenElement(5, "h3");
            builder.AddContent(6, Localizer["InputData"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "<hr>");

            // Error banner, shown for load, upload and save failures alike.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                builder.OpenElement(8, "div");
                builder.OpenElement(9, "label");
                builder.AddAttribute(10, "class", "error-message");
                builder.AddContent(11, _errorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Data != null)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "row header-row");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "col-2 align-content-center");
                builder.AddContent(16, Localizer["Name"].Value);
                builder.CloseElement();
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col-5");
                builder.AddContent(20, Localizer["Value"].Value);
                builder.CloseElement();
                builder.CloseElement();

                foreach (var formItem in Data)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "row draft-form-row");
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "col-2");
                    builder.AddContent(25, formItem.DisplayName);
                    builder.CloseElement();

                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "col-8");
                    // Three editors: datetime-local for dates, a textarea for strings, and
                    // otherwise an input whose type comes from HtmlType. Non-editable fields are
                    // rendered disabled.
                    if (formItem.IsDateTime)
                    {
                        builder.OpenElement(29, "input");
                        builder.AddAttribute(30, "class", "draft-form-input");
                        builder.AddAttribute(31, "type", "datetime-local");
                        builder.AddAttribute(32, "value", formItem.ToStringValue());
                        builder.AddAttribute(33, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
                        {
                            // An empty date value is stored as an empty string; any other value is
                            // parsed into a DateTime.
                            formItem.Value = string.IsNullOrEmpty(args.Value?.ToString())
                                ? string.Empty
                                : (object)DateTime.Parse(args.Value.ToString());
                        }));
                        builder.AddAttribute(34, "disabled", !formItem.Editable);
                        builder.CloseElement();
                    }
                    else if (formItem.IsString)
                    {
                        builder.OpenElement(35, "textarea");
                        builder.AddAttribute(36, "class", "draft-form-input");
                        builder.AddAttribute(37, "value", formItem.ToStringValue());
                        builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
                        {
                            formItem.Value = args.Value;
                        }));
                        builder.AddAttribute(39, "disabled", !formItem.Editable);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(40, "input");
                        builder.AddAttribute(41, "class", "draft-form-input");
                        builder.AddAttribute(42, "type", formItem.HtmlType);
                        builder.AddAttribute(43, "value", formItem.ToStringValue());
                        builder.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
                        {
                            formItem.Value = args.Value;
                        }));
                        // "checked" is only true for boolean fields whose value reads as true.
                        builder.AddAttribute(45, "checked", formItem.IsBoolean && formItem.ToBooleanValue());
                        builder.AddAttribute(46, "disabled", !formItem.Editable);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(47, "h3");
            builder.AddContent(48, Localizer["Attachments"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(49, "<hr>");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row header-row");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-4");
            builder.AddContent(54, Localizer["AttachmentTableFileNameHeader"].Value);
            builder.CloseElement();
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-2");
            builder.AddContent(58, Localizer["AttachmentTableFileSizeHeader"].Value);
            builder.CloseElement();
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "col-1");
            builder.AddContent(62, Localizer["Actions"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Same set as in LoadFiles: stored attachments minus those marked for removal, plus
            // the staged uploads.
            var shownFiles = originalAttachmentFiles
                .Except(needRemovingAttachmentFiles)
                .Union(needAddAttachmentFiles.Keys);

            foreach (var file in shownFiles)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "row");

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "col-4 text-break");
                builder.AddContent(67, file.NameWithExtension);
                builder.CloseElement();

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "col-2");
                builder.AddContent(71, CalculateFileSize(file.Size));
                builder.CloseElement();

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "col-1");
                // Staged files download straight from their temp file. Stored ones use the
                // DownloadAttachmentFile endpoint with the item id and attachment id.
                if (needAddAttachmentFiles.ContainsKey(file))
                {
                    builder.OpenElement(75, "a");
                    builder.AddAttribute(76, "href", "tempAttachmentFiles/" + needAddAttachmentFiles[file]);
                    builder.AddAttribute(77, "download", file.NameWithExtension);
                    builder.AddAttribute(78, "title", Localizer["Download_Link"].Value);
                    builder.AddAttribute(79, "class", "icon-btn icon-btn-download");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(80, "a");
                    builder.AddAttribute(81, "href", $"{NavigationManager.BaseUri}QueueItems/DownloadAttachmentFile?queueItemId={QueueItemId}&attachmentFileId={file.Id}");
                    builder.AddAttribute(82, "download", file.NameWithExtension);
                    builder.AddAttribute(83, "title", Localizer["Download_Link"].Value);
                    builder.AddAttribute(84, "class", "icon-btn icon-btn-download");
                    builder.CloseElement();
                }
                builder.OpenElement(85, "a");
                builder.AddAttribute(86, "title", Localizer["Delete_Link"].Value);
                builder.AddAttribute(87, "class", "icon-btn icon-btn-cross");
                // The closure captures this row's file, so each cross icon removes its own
                // attachment.
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => RemoveAttachmentFile(file)));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "container");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "row my-4");
            builder.AddMarkupContent(93, "<div class=\"col-2\"></div>");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "col-6 d-flex justify-content-end");
            // The label points at the hidden InputFile with id "input-file", so clicking it opens
            // the file picker.
            builder.OpenElement(96, "label");
            builder.AddAttribute(97, "class", "btn btn-secondary");
            builder.AddAttribute(98, "for", "input-file");
            builder.AddAttribute(99, "style", "cursor: pointer");
            builder.AddAttribute(100, "title", Localizer["AttachFile"].Value);
            builder.AddMarkupContent(101, "<i class=\"icons8-upload\"></i> ");
            builder.AddContent(102, Localizer["AttachFile"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(103, "<hr>");

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "container");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "row my-4");
            builder.AddMarkupContent(108, "<div class=\"col-2\"></div>");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "col-6 d-flex justify-content-end");

            builder.OpenElement(111, "button");
            // Both buttons save; only SaveAndSendToWork changes the status to New.
            builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDraft));
            builder.AddAttribute(113, "class", "btn btn-secondary me-5");
            builder.AddAttribute(114, "title", Localizer["SaveDraftDescription"].Value);
            builder.AddContent(115, Localizer["SaveDraft"].Value);
            builder.CloseElement();

            builder.OpenElement(117, "button");
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNew));
            builder.AddAttribute(119, "class", "btn btn-primary");
            builder.AddAttribute(120, "title", Localizer["SaveAndSendToWorkDescription"].Value);
            builder.AddContent(121, Localizer["SaveAndSendToWork"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The InputFile stays hidden and allows several files; every selection goes to
            // LoadFiles.
            builder.OpenComponent<InputFile>(123);
            builder.AddComponentParameter(124, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, LoadFiles));
            builder.AddComponentParameter(125, "id", "input-file");
            builder.AddComponentParameter(126, "multiple", true);
            builder.AddComponentParameter(127, "hidden", true);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Visibility follows showProgressBar. With no close button, the footer's Cancel is the
            // only way to stop an upload from the popup.
            builder.OpenComponent<DxPopup>(129);
            builder.AddComponentParameter(130, "HeaderText", Localizer["UploadingFiles"].Value);
            builder.AddComponentParameter(131, "ShowFooter", true);
            builder.AddComponentParameter(132, "ShowCloseButton", false);
            builder.AddComponentParameter(133, "Visible", showProgressBar);
            builder.AddComponentParameter(134, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                showProgressBar = value;
            }));
            builder.AddAttribute(135, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
            {
                body.OpenElement(136, "div");
                body.AddAttribute(137, "class", "container");
                body.AddMarkupContent(138, "<p></p>");
                body.OpenElement(139, "div");
                body.AddAttribute(140, "class", "progress");
                body.OpenElement(141, "div");
                body.AddAttribute(142, "class", "progress-bar");
                body.AddAttribute(143, "role", "progressbar");
                // The bar width uses the fraction with the "0%" format, so 0.5 is written as
                // "50%".
                body.AddAttribute(144, "style", $"width: {progressPercent:0%}");
                body.AddAttribute(145, "aria-valuenow", "0");
                body.AddAttribute(146, "aria-valuemin", "0");
                body.AddAttribute(147, "aria-valuemax", "100");
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(148, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
            {
                footer.OpenElement(149, "button");
                footer.AddAttribute(150, "class", "btn btn-secondary");
                footer.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelLoadFiles));
                footer.AddContent(152, Localizer["Cancel"].Value);
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

}

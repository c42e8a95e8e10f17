/*
 * Supplies the fixed English texts that the patch client's localization interface asks for, one
 * read-only property per message. Each getter returns a constant literal, so every read yields the
 * same string and no state is kept or changed. Messages containing {0} or {1} are composite format
 * templates whose arguments come from whichever code reads them; the others are shown as they are.
 */
using MHLab.Patch.Core.Client.Localization;

namespace RalreRo.Scripts.Common.CustomLauncher
{
    /// <summary>
    /// The getters are expression-bodied and have no backing fields, so an instance holds no data
    /// and one instance can serve every reader.
    /// </summary>
    public class PritevanUpdaterMessages : IUpdaterLocalizedMessages
    {
        /// <summary>
        /// Takes two arguments, {0} and {1}; formatting this template with fewer than two arguments
        /// throws a FormatException.
        /// </summary>
        public string UpdateDownloadingArchive
        {
            get => "Downloading patch {0} to {1}...";
        }
        public string UpdateDownloadedArchive
        {
            // Joins its two arguments with an underscore rather than the word "to" used by the
            // neighbouring archive messages.
            get => "Downloaded patch archive {0}_{1}.";
        }
        public string UpdateDecompressingArchive
        {
            get => "Decompressing patch {0} to {1}...";
        }
        public string UpdateDecompressedArchive
        {
            get => "Decompressed patch {0} to {1}.";
        }
        /// <summary>
        /// The per-file messages from here down each take a single argument in {0}.
        /// </summary>
        public string UpdateUnchangedFile
        {
            get => "Unchanged file: {0}";
        }
        public string UpdateProcessingNewFile
        {
            get => "Adding new file: {0}";
        }
        public string UpdateProcessedNewFile
        {
            get => "Added new file: {0}";
        }
        public string UpdateProcessingDeletedFile
        {
            get => "Deleting file: {0}";
        }
        public string UpdateProcessedDeletedFile
        {
            get => "Deleted file: {0}";
        }
        public string UpdateProcessingUpdatedFile
        {
            get => "Updating file: {0}";
        }
        public string UpdateProcessedUpdatedFile
        {
            get => "Updated file: {0}";
        }
        public string UpdateProcessingChangedAttributesFile
        {
            get => "Fixing file attributes: {0}";
        }
        public string UpdateProcessedChangedAttributesFile
        {
            get => "Fixed file attributes: {0}";
        }
        public string UpdateCheckedFile
        {
            get => "Checked {0}";
        }
        public string UpdateFixedAttributes
        {
            get => "Fixed attributes for {0}";
        }
        public string UpdateFixedMetadata
        {
            get => "Fixed metadata for {0}";
        }
        public string UpdateDownloadingFile
        {
            get => "Downloading {0}";
        }
        public string UpdateRepairedFile
        {
            get => "Repaired {0}";
        }

        /// <summary>
        /// The connectivity and log-file messages have no placeholders and are returned as plain
        /// text.
        /// </summary>
        public string NotAvailableNetwork
        {
            get => "Network is not available or connectivity is low/weak... Check your connection!";
        }
        public string NotAvailableServers
        {
            get => " Poor network connection, please check, wait some minutes and retry later!";
        }
        public string LogsFileNotWritable
        {
            // Worded as a yes/no question, so the text suits a confirmation prompt rather than a
            // plain notice.
            get => "Cannot write to the logs file. Probably the Launcher has not sufficient privileges. Continue anyway?";

        }

        /// <summary>
        /// The overall process status messages below carry no placeholders.
        /// </summary>
        public string UpdateProcessProgressing
        {
            get => "Updating process in progress...";
        }
        public string UpdateProcessCompleted
        {
            get => "Updating process completed successfully!";
        }

        public string UpdateProcessFailed
        {
            get => "Updating process failed!";
        }

        public string UpdateRestartNeeded
        {
            get => "A restart is needed!";
        }

    }
}

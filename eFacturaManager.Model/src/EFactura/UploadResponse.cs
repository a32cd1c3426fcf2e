/*
 * Carries the result of an upload: the IndexIncarcare number, an execution status, a response date
 * kept as a string, and an error message.
 */
using Prism.Mvvm;

namespace eFacturaManager.Model.EFactura
{
    public class UploadResponse : BindableBase
    {
        public UploadResponse()
        {
            // -1 marks an index that was never set, because the constructor runs before any
            // property is assigned. A result with no index keeps -1.
            IndexIncarcare = -1;
        }

        private long indexIncarcare;
        private string executionStatus;
        private string responseDate;
        private string errorMessage;

        public long IndexIncarcare
        {
            get => indexIncarcare;
            set => SetProperty(ref indexIncarcare, value);
        }

        public string ExecutionStatus
        {
            get => executionStatus;
            set => SetProperty(ref executionStatus, value);
        }

        public string ResponseDate
        {
            get => responseDate;
            set => SetProperty(ref responseDate, value);
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }
    }
}

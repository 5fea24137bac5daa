/*
 * Exception for a missing DirectShow filter that records which filter it was and always reports
 * VideoErrorEnum.FilterMissing as its error type.
 */
using TelnoRen.Common.Exceptions;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.Interfaces;
using IVideoErrorType = TelnoRen.Video.Common.IVideoErrorType;

namespace TelnoRen.Video.DirectShow.Misc
{
    public class MissingDShowFilterException : BaseCustomException, IVideoErrorType
    {
        private readonly ScDsFilters _filter;

        /// <summary>
        /// The message is built by appending the enum value's name to a fixed text.
        /// </summary>
        public MissingDShowFilterException(ScDsFilters filter) : base("Missing Directshow filter: " + filter)
        {
            _filter = filter;
        }

        public ScDsFilters Filter
        {
            get { return _filter; }
        }

        public override string Prefix
        {
            get { return ""; }
        }

        public VideoErrorEnum ErrorType
        {
            // The same for every instance, whichever filter is missing.
            get { return VideoErrorEnum.FilterMissing; }
        }
    }
}

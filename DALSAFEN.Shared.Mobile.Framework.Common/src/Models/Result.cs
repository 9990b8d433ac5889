/*
 * Non-generic operation outcome built only through the static Success and Error factories, because
 * the constructor is protected and both concrete subclasses are private.
 */
using System.Collections.Generic;
using System.Linq;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public abstract class Result : IResult
    {
        public abstract bool IsSuccessful { get; }

        public object ReturnValue { get; private set; }

        public virtual IEnumerable<string> Errors { get; private set; } = Enumerable.Empty<string>();

        /// <summary>
        /// A success carries an optional return value and an empty error list. An error carries the
        /// given messages and a null ReturnValue.
        /// </summary>
        public static IResult Success(object returnValue = null) => new SuccessfulResult(returnValue);
        public static IResult Error(string[] errors) => new ErrorResult(errors);
        /// <summary>
        /// Wraps a single message into a one-element array.
        /// </summary>
        public static IResult Error(string error) => new ErrorResult(new[] { error });

        protected Result() { }

        private class SuccessfulResult: Result
        {
            public override bool IsSuccessful => true;

            public SuccessfulResult(object returnValue)
            {
                ReturnValue = returnValue;
            }
        }

        private class ErrorResult : Result
        {
            public override bool IsSuccessful => false;

            public ErrorResult(string[] errors)
            {
                Errors = errors;
            }
        }
    }
}

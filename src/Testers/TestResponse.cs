/*
 * Holds the outcome of one test, the tool's output and error text, and the type of the tester that
 * produced it; the values can be set only through the constructor.
 */
using System;
using System.Text;

namespace Obdalia.ArchiveTester.Core.Testers
{
    internal sealed class TestResponse
    {
        public enum ResultTypes
        {
            Passed
            , Failed
            , NotTested
            , SkippedDueToTimeout
            , SkippedOnRequest
            , TesterNotFound
            , CouldNotTestUsingThisTester
        }

        public ResultTypes Result { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }
        public Type TesterType { get; private set; }

        /// <summary>
        /// Leaves Result at Passed, the first enum value, and leaves both strings and the type
        /// null.
        /// </summary>
        public TestResponse() { }

        public TestResponse(ResultTypes Result, string Output, string Error, Type TesterType)
        {
            this.Result = Result;
            this.Output = Output;
            this.Error = Error;
            this.TesterType = TesterType;
        }

        /// <summary>
        /// True only when Error is not empty; null and an empty string both count as no error.
        /// </summary>
        public bool HasError()
        {
            return Error != null && Error.Length > 0;
        }

        /// <summary>
        /// Returns a string built concatenating Error and Output, followed by a new line when Output is not empty.
        /// </summary>
        public string GetErrorLogContent()
        {
            // Error comes first with nothing after it, so Error "E" and Output "O" give "EO"
            // followed by a newline.
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Error)) sb.Append(Error);
            if (!string.IsNullOrEmpty(Output)) sb.AppendLine(Output);
            return sb.ToString();
        }
    }
}

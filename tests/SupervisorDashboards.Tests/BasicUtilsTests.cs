/*
 * Checks that ExceptionProcessing.ExtractMessage joins an exception's message with those of its
 * inner exceptions, one per line, and gives an empty string for null.
 */
using System;
using BasicUtils;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class BasicUtilsTests
    {
        [Fact]
        public void ExtractMessage_JoinsTheMessagesOfEveryInnerException()
        {
            var e = new InvalidOperationException("spolja", new ArgumentException("sredina", new Exception("uzrok")));

            Assert.Equal("spolja\nsredina\nuzrok", ExceptionProcessing.ExtractMessage(e));
            Assert.Equal("", ExceptionProcessing.ExtractMessage(null));
        }
    }
}

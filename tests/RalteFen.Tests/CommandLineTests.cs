/*
 * Checks the service's command-line options as parsed by CommandLineParser.Parse. It covers values
 * given as "--name=value" and as "--name value", help text naming each option, unknown or
 * malformed arguments raising InvalidArgumentException, conflicting flags raising LogicException,
 * and a lenient parse that lets positional arguments through. The helper parses each time into a
 * new options object, so no test sees another's values.
 */
using System.Linq;
using BeldeVia;
using BeldeVia.Common.CommandLine;
using BeldeVia.Training.Service;
using Xunit;

namespace RalteFen.Tests
{
    public class CommandLineTests
    {
        private static RalteFenServiceCommandLineOptions Parse(params string[] args)
        {
            // The final true makes the parse strict; the lenient test below passes false so that
            // non-option arguments are allowed.
            return CommandLineParser.Parse(args, new RalteFenServiceCommandLineOptions(), true);
        }

        [Fact]
        public void ServiceOptionsAreReadInBothForms()
        {
            var options = Parse("--gpu-mode=off", "--gpu-devices", "0,1", "--optimized-gpu-memory", "2", "--training-image-cache-path=/tmp/cache", "--runtime-only");

            Assert.Equal(GpuMode.OFF, options.GpuMode.Value);
            Assert.Equal(new[] { "0", "1" }, options.GpuDevices.Value);
            Assert.Equal(OptimizedGpuMemoryOverride.Bytes, options.OptimizedGpuMemoryOverride.Value);
            // "--optimized-gpu-memory 2" gives the Bytes override and 2 × 1024 × 1024 = 2097152
            // bytes, so the number is taken in mebibytes.
            Assert.Equal(2UL * 1024 * 1024, options.OptimizedGpuMemoryBytes);
            Assert.Equal("/tmp/cache", options.TrainingImageCachePath.Value);
            Assert.True(options.RuntimeOnly.Value);
            // EnableRuntime stays false next to RuntimeOnly; giving both flags is the error
            // checked further down.
            Assert.False(options.EnableRuntime.Value);
            // With no arguments the override is None, so the Bytes value above comes only from the
            // option.
            Assert.Equal(OptimizedGpuMemoryOverride.None, Parse().OptimizedGpuMemoryOverride.Value);
        }

        [Fact]
        public void HelpListsEveryOption()
        {
            var options = new RalteFenServiceCommandLineOptions();
            // Options without a name are skipped because they have no "--" form to look for in the
            // help.
            foreach (var option in options.Options.Where(o => o.Name != null))
            {
                Assert.Contains("--" + option.Name, options.HelpText);
            }
        }

        [Theory]
        [InlineData("--bogus")]
        [InlineData("--gpu-mode=fast")]
        [InlineData("--gpu-mode=1")]
        [InlineData("--auto-save-interval=ten")]
        [InlineData("--http-address")]
        public void BadOptionsAreInvalidArguments(string argument)
        {
            // The cases are an unknown name, a GpuMode value that does not exist (also as a
            // number), a non-numeric interval, and an option given without its value.
            Assert.Throws<InvalidArgumentException>(() => Parse(argument));
        }

        [Fact]
        public void OptionsThatExcludeEachOtherAreALogicError()
        {
            // The message must name one of the conflicting options so the user knows which one to
            // drop.
            var ex = Assert.Throws<LogicException>(() => Parse("--runtime-only", "--enable-runtime"));
            Assert.Contains("--runtime-only", ex.Message);
        }

        [Fact]
        public void ALenientParseLeavesOtherArgumentsToTheProgram()
        {
            // "a.vwsa" is not an option; with strict set to false the parser leaves it alone and
            // still reads the flag after it.
            var options = CommandLineParser.Parse(new[] { "a.vwsa", "--debug-logging" }, new RalteFenServiceCommandLineOptions(), false);
            Assert.True(options.DebugLogging.Value);
        }
    }
}

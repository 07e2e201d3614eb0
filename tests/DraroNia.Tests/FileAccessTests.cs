/*
 * Loads each embedded ramp and checks its shape: every channel is full length, never falls, and
 * ends above half scale.
 */
using System;
using Xunit;

namespace DraroNia.Tests
{
    public class FileAccessTests
    {
        [Theory]
        [InlineData("lowlight")]
        [InlineData("eyecare")]
        [InlineData("gaming")]
        public void ReadResourceRampFillsRisingChannels(string name)
        {
            Gdi32dll.RAMP ramp = new Gdi32dll.RAMP(0);
            FileAccess.ReadResourceRamp(ref ramp, name);

            foreach (UInt16[] channel in new[] { ramp.Red, ramp.Green, ramp.Blue })
            {
                Assert.Equal(256, channel.Length);
                for (int i = 1; i < 256; i++)
                {
                    // Equal neighbours pass, so flat stretches are allowed.
                    Assert.True(channel[i] >= channel[i - 1], name + " falls at " + i);
                }
                Assert.True(channel[255] > 32768);
            }
            if (name == "eyecare")
            {
                // At full input, the eyecare ramp must give blue less than red.
                Assert.True(ramp.Blue[255] < ramp.Red[255]);
            }
        }
    }
}

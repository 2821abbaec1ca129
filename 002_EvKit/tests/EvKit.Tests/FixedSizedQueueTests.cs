/*
 * Checks the bounded sample buffer: Enqueue drops the oldest samples beyond MaxSize, so five
 * samples in three slots leave 3, 4 and 5 in order.
 */
using Connection;
using Xunit;

namespace EvKit.Tests
{
    public class FixedSizedQueueTests
    {
        [Fact]
        public void FftBufferKeepsTheNewestSamplesInOrder()
        {
            var buffer = new FixedSizedQueue<double>(3);
            foreach (double sample in new[] { 1.0, 2, 3, 4, 5 }) buffer.Enqueue(sample);
            Assert.Equal(new[] { 3.0, 4, 5 }, buffer.GetArray());
        }

        [Fact]
        public void ResizeTrimsAtTheNextSampleAndClearEmpties()
        {
            var buffer = new FixedSizedQueue<double>(3);
            foreach (double sample in new[] { 1.0, 2, 3 }) buffer.Enqueue(sample);
            // Lowering MaxSize trims nothing until the next Enqueue, which cuts the buffer down to
            // the newest sample.
            buffer.MaxSize = 1;
            Assert.Equal(3, buffer.Count);
            buffer.Enqueue(4);
            Assert.Equal(new[] { 4.0 }, buffer.GetArray());
            buffer.Clear();
            Assert.Equal(0, buffer.Count);
        }
    }
}

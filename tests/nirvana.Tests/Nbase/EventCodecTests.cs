using System.IO;
using System.Text;
using com.lanritro.foundation.fbase;
using com.lanritro.foundation.io;
using com.lanritro.nirvana.nbase;
using com.lanritro.nirvana.nbase.events;
using Xunit;

namespace nirvana.Tests.Nbase
{
    public class EventCodecTests
    {
        private static T roundTrip<T>(nEvent evt) where T : nEvent
        {
            MemoryStream buffer = new MemoryStream();
            fEventOutputStream output = new fEventOutputStream(buffer, nEventFactory.getDefault(), true);
            output.writeEvent(evt);
            output.flush();
            fEventInputStream input = new fEventInputStream(new MemoryStream(buffer.ToArray()), nEventFactory.getDefault(), 0, true);
            return Assert.IsType<T>(input.readEvent());
        }

        [Fact]
        public void RequestKeepsItsIdRequestIdAndChannel()
        {
            nChannelAttributes attributes = new nChannelAttributes("/orders", 100, 5000, 1);
            attributes.setUniqueId(4711);
            attributes.setChannelMode(101);
            nMakeChannel request = new nMakeChannel(attributes, 5, 7);

            nMakeChannel copy = roundTrip<nMakeChannel>(request);

            Assert.Equal(1, copy.getId());
            Assert.NotEqual(0, request.getRequestId());
            Assert.Equal(request.getRequestId(), copy.getRequestId());
            Assert.True(copy.isSynchronous());
            Assert.Equal(attributes.getName(), copy.getChannelAttributes().getName());
            Assert.Equal(4711, copy.getChannelAttributes().getUniqueId());
            Assert.Equal(101, copy.getChannelAttributes().getChannelMode());
            Assert.Equal(5, copy.getInitialEID());
            Assert.Equal(7, copy.getMask());
        }

        [Fact]
        public void ChannelRequestKeepsTheChannelUniqueId()
        {
            nChannelAttributes attributes = new nChannelAttributes("/orders", 100, 5000, 1);
            attributes.setUniqueId(99);
            nGetLastEID request = new nGetLastEID(attributes);

            nGetLastEID copy = roundTrip<nGetLastEID>(request);

            Assert.Equal(request.getRequestId(), copy.getRequestId());
            Assert.Equal(99, copy.getChannelAttributesId());
        }

        [Fact]
        public void PublishedKeepsTagDataPropertiesAndEventId()
        {
            fEventDictionary properties = new fEventDictionary();
            properties.put("colour", "red");
            properties.put("size", 3);
            nPublished request = new nPublished(42, Encoding.UTF8.GetBytes("tag"), Encoding.UTF8.GetBytes("data"), 0, properties, 0, true, null);
            nPublished delivered = new nPublished(10, request);
            delivered.setEID(17);

            nPublished copy = roundTrip<nPublished>(delivered);

            Assert.Equal(10, copy.getId());
            Assert.Equal(42, copy.getChannelAttributesId());
            Assert.Equal(17, copy.getEID());
            Assert.Equal("tag", Encoding.UTF8.GetString(copy.getTag()));
            Assert.Equal("data", Encoding.UTF8.GetString(copy.getData()));
            Assert.Equal("red", copy.getDictionary().getString("colour"));
            Assert.Equal(3, copy.getDictionary().getInt("size"));
        }

        [Fact]
        public void HiddenSyncFlagsAnswerThroughTheBase()
        {
            nPurge purge = new nPurge();
            purge.setSyncFlag(false);
            nEvent asEvent = purge;
            Assert.False(asEvent.isSynchronous());

            nEvent published = new nPublished();
            Assert.False(published.isSynchronous());
        }
    }
}

namespace Calbevex.BELVIZA.DCCI.Device.Plugin.PinPad.DemoPinPad.Tests
{
    using Calbevex.BELVIZA.DCCI.Device.Api;

    using System.ComponentModel;
    using Xunit;

    public class DemoPinPadTests
    {
        [Fact]
        public void IdentifiesItselfFromTheStringsResource()
        {
            CMCaptureDevice device = new DemoPinPad();

            Assert.Equal("Pin Pads From File", device.Name);
            Assert.Equal("Used to get Pin pad input", device.Description);
            Assert.Equal(DevType.PinPad, device.DeviceType);
        }

        [Fact]
        public void SettingsCarryLocalizedNamesDescriptionsAndCategory()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(new DemoPinPad());
            PropertyDescriptor title = properties["Title"];
            PropertyDescriptor filename = properties["Filename"];

            Assert.Equal("Title", title.DisplayName);
            Assert.Equal("Options", title.Category);
            Assert.Equal("The title of the capture activity (Property: string Title)", title.Description);
            Assert.Equal("Document file", filename.DisplayName);
            Assert.Equal("Options", filename.Category);
            Assert.StartsWith("The file whose text is captured", filename.Description);
        }
    }
}

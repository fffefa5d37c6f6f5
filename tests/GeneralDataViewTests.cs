using System.Linq;
using Jalmenex.Compiling.Export;
using Jalmenex.GeneralData;
using Xunit;

namespace Jalmenex.Tests
{
    /// <summary>
    /// Тесты моделей представления Jalmenex.GeneralData, которые загружаются без WPF.
    /// </summary>
    public class GeneralDataViewTests
    {
        /// <summary>
        /// The model copies the device's settings and holds edits apart from them until
        /// AplySettings is called.
        /// </summary>
        [Fact]
        public void PortSettingsReachDeviceOnlyOnAply()
        {
            var model = new DeviceViewModel();
            // A device value that the model hasn't changed reads straight through and does not
            // count as a modification.
            model.Device.BaudRate = BaudRate.Baud19200;
            Assert.Equal(BaudRate.Baud19200, model.BaudRate);
            Assert.False(model.IsModified);

            model.PortName = "COM7";
            model.Parity = Parity.Even;
            Assert.True(model.IsModified);
            Assert.Equal("COM7", model.PortName);
            // Edits stay in the model, so the device keeps its old port until the settings are
            // applied.
            Assert.NotEqual("COM7", model.Device.PortName);

            // Applying copies every setting, including the untouched baud rate, and clears
            // IsModified.
            model.AplySettings();
            Assert.False(model.IsModified);
            Assert.Equal("COM7", model.Device.PortName);
            Assert.Equal(Parity.Even, model.Device.Parity);
            Assert.Equal(BaudRate.Baud19200, model.Device.BaudRate);
        }

        [Fact]
        public void ExportElementGroupsPropertiesByCategoryAndTracksExpanded()
        {
            var element = new ExportElement("Таймер", false, new[]
            {
                new ExportProperty { Name = "a", Category = "Время" },
                new ExportProperty { Name = "b", Category = "Режим" },
                new ExportProperty { Name = "c", Category = "Время" },
            });
            var model = new ExportElementViewModel(element);
            // Categories come in order of first appearance, and each keeps its properties in input
            // order: "Время" gets a and c.
            Assert.Equal(new[] { "Время:a,c", "Режим:b" }, model.Categories.Select(item => item.Name + ":" + string.Join(",", item.Properties.Select(p => p.Name))));

            model.IsExpanded = true;
            // CurrentExpanded is static, so expanding a model makes it the one current expanded
            // element for all instances.
            Assert.Same(model, ExportElementViewModel.CurrentExpanded);
        }
    }
}

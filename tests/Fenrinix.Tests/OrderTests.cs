/*
 * Saves a new order with the hard-drive transfer type to a uniquely named temporary XML file,
 * reloads it and checks that the type survives. The finally block removes the file even when an
 * assertion fails.
 */
using System;
using System.IO;
using Xunit;

namespace Fenrinix.Tests
{
    public class OrderTests
    {
        [Fact]
        public void OrderKeepsItsTransferTypeInOrderXml()
        {
            string location = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                using (Order order = new Order())
                {
                    order.TransferType = OrderTransferType.HardDrive;
                    Assert.True(order.ToFile(location));
                }
                // The first order is disposed before this reload, so the value read back can only
                // come from the file.
                using (Order order = Order.FromFile(location))
                    Assert.Equal(OrderTransferType.HardDrive, order.TransferType);
            }
            finally
            {
                File.Delete(location);
            }
        }
    }
}

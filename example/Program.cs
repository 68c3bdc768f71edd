/*
 * Runs one pass against the web service: checks the server, adds a contact entry, saves an order
 * and reloads it by its assigned Id, then tries a licence activation for that order's serial
 * number.
 */
using System;
using CloudServices.IntfcV2;
using CloudServices.Models;
using CloudServices.ViewModel;

namespace CloudServices.Example
{
  // Run with WebSrvcLocal on the command line while the API stand-in (stubs/LicensingApi) runs.
  public static class Program
  {
    public static void Main(string[] args)
    {
      var srvc = (WebSrvcV2)WebSrvc.GetWebSrvc();
      Console.WriteLine("Server available: " + srvc.IsServerAvailable());
      var contact = srvc.ContactUsAdd(new ContactUs { Name = "Ann", Email = "ann@example.com", Message = "Hello", InsertDate = DateTime.Now });
      Console.WriteLine("Contact entry added, Id " + contact.Id);
      var order = srvc.SaveOrder_V2(new OrderViewModel { SerialNumber = Guid.NewGuid(), Date = DateTime.Now, FirstName = "Ann", QuantityModel01 = 2 });
      var loaded = srvc.LoadOrder_V2(order.Id);
      Console.WriteLine($"Order {order.Id} saved and loaded back: serial number {loaded.SerialNumber}, quantity {loaded.GetMaxQnt()}");
      try
      {
        // The local ApiServer answers every licensing call with 403, so this call throws there and
        // only the refusal is printed.
        srvc.ActivateProduct(new ActivationParams { SerialNumber = order.SerialNumber.ToString(), MachineKey = "MACHINE-1" });
      }
      catch (Exception ex)
      {
        Console.WriteLine("Licence activation refused: " + ex.Message);
      }
    }
  }
}

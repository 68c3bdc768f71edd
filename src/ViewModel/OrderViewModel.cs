/*
 * Order with its serial-number activations, used for loading and saving orders by id.
 */
using System.Collections.Generic;
using CloudServices.Models;

namespace CloudServices.ViewModel
{
  public class OrderViewModel : Order
  {
    public List<SNActivation> OrderActivations { get; set; }
  }
}

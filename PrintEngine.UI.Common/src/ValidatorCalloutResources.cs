/*
 * Provides the ComponentResourceKey, tied to this type, under which the default error template is
 * looked up.
 */
using System.Windows;

namespace PrintEngine.UI.Common
{
   public class ValidatorCalloutResources
   {
      public static ComponentResourceKey DefaultErrorTemplateKey
      {
         get { return new ComponentResourceKey(typeof(ValidatorCalloutResources), "DefaultErrorTemplate"); }
      }
   }
}

/*
 * Exposes a breadcrumb item whose Name getter always returns the literal "Name".
 */
using System.Resources;

namespace Obvovia.Phone
{
    public class FakeBreadCrumbItem
    {
        public string Name
        {
            get
            {
               return "Name";
            }
        }
    }
}

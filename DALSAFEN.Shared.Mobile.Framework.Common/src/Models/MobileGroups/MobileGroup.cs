/*
 * Mutable mobile group with an id, a name and a PIN backed by private fields; SecurityContext
 * pairs it with IMobileGroup for JSON.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models.MobileGroups
{
    public class MobileGroup : IMobileGroup
    {
        private int _id;
        private string _name;
        private string _pin;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string PIN
        {
            get { return _pin; }
            set { _pin = value; }
        }
    }

}

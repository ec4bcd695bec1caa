/*
 * Holds a user's ID, name, token, device ID and volume; the volume property passes straight
 * through to the public _volume field.
 */
namespace UAClient.Models
{
    public class User
    {
        public int userid;
        public string username;
        public string token;
        public double _volume;
        public string deviceID;
        public double volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }
    }
}

/*
 * Plain data holder for five speed-dial strings. Its lowercase, underscored property names match
 * JSON keys of the same spelling, so a name-matching serializer can fill it.
 */
namespace DradaTra.Helpers
{
    public class SpeedDialsJsonMapper
    {
        private string _extension_user;
        private string _whisper;
        private string _pickup;
        private string _spy;
        private string _conference;

        public string extension_user { get => _extension_user; set => _extension_user = value; }
        public string whisper { get => _whisper; set => _whisper = value; }
        public string pickup { get => _pickup; set => _pickup = value; }
        public string spy { get => _spy; set => _spy = value; }
        public string conference { get => _conference; set => _conference = value; }
    }
}

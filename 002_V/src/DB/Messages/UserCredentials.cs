/*
 * Connection login data: user, password, connection name, the target hub's name, a version number,
 * and options such as whether to read by WebSockets.
 */
namespace V.DB.Messages
{
    public class UserCredentials
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string ConnectionName { get; set; }
        public string TargetHubName { get; set; }
        public uint Version { get; set; }
        public ConnectionOptions Options { get; set; }
    }

    public class ConnectionOptions
    {
        public bool ReadByWebSockets { get; set; }
    }
}

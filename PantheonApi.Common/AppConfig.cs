namespace PantheonApi.Common
{
    // Settings a manager, service or repository is given; ApiUserConfig takes the connection string from the API user instead.
    public class AppConfig
    {
        private string _connectionString;

        public string ConnectionString
        {
            get { return GetConnectionString(); }
            set { _connectionString = value; }
        }

        public int LocalDeviceId { get; set; }

        public string LocalDocType { get; set; }

        public string ApiBaseAddress { get; set; }

        public string ApiUsername { get; set; }

        public string ApiPassword { get; set; }

        protected virtual string GetConnectionString()
        {
            return _connectionString;
        }
    }
}

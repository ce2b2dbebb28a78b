/*
 * A single shared instance receives temperature readings from a RabbitMQ queue. Configure stores
 * the broker address, and Start opens a connection, declares the queue and subscribes a consumer
 * to it. Each message is parsed into a sample that is kept in LastSample. Every reading, parse
 * failure, connection shutdown and failed Start passes through ChangeStatus, which stores the text
 * in LastStatus and raises StatusChanged. Stop aborts the connection, after which Running is
 * false.
 */
using System;
using System.Globalization;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Nexus
{
    /// <summary>
    /// Consumes the temperature readings published to the RabbitMQ queue "AM_TemperatureSensors".
    /// Each message is "sensorNumber,temperature" in ASCII, for example "3,1580".
    /// </summary>
    public class AM_TemperatureSensors_ConnectionManager
    {
        private const string QueueName = "AM_TemperatureSensors";

        private static readonly AM_TemperatureSensors_ConnectionManager _instance = new AM_TemperatureSensors_ConnectionManager();

        /// <summary>
        /// Start reads these two fields, so Configure has to be called before Start.
        /// </summary>
        private string _ipAddress;
        private int _port;
        /// <summary>
        /// Null until Start succeeds and null again after Stop or a failed Start. Running checks
        /// for null as well as IsOpen.
        /// </summary>
        private IConnection _connection;

        private AM_TemperatureSensors_ConnectionManager()
        {
        }

        public static AM_TemperatureSensors_ConnectionManager Instance => _instance;

        /// <summary>
        /// Raised after every reading and every connection failure; LastStatus tells which.
        /// </summary>
        public event OnStatusChanged StatusChanged;

        public bool Running => _connection != null && _connection.IsOpen;

        /// <summary>
        /// "Data Retrieved" after a reading, otherwise the text of the last failure.
        /// </summary>
        public string LastStatus { get; private set; }

        public AM_TemperatureSensor LastSample { get; private set; }

        public void Configure(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            _port = port;
        }

        public void Start()
        {
            try
            {
                var factory = new ConnectionFactory
                {
                    Endpoint = new AmqpTcpEndpoint(_ipAddress, _port),
                    UserName = "guest",
                    Password = "guest"
                };
                _connection = factory.CreateConnection();
                // A close by the broker or a lost link reports its reply text through the same
                // status path as a failed reading.
                _connection.ConnectionShutdown += (sender, e) => ChangeStatus(e.ReplyText);
                IModel channel = _connection.CreateModel();
                channel.QueueDeclare(QueueName, true);
                // Received is raised on the client library's delivery thread, not on the thread
                // that called Start, so StatusChanged handlers run there too.
                var consumer = new EventingBasicConsumer();
                consumer.Received += Consumer_Received;
                channel.BasicConsume(QueueName, true, null, consumer);
            }
            catch (Exception ex)
            {
                // Drops a connection that was only partly set up, so Running stays false after a
                // failed Start.
                Stop();
                ChangeStatus(ex.Message);
            }
        }

        public void Stop()
        {
            if (_connection != null)
            {
                _connection.Abort();
                _connection = null;
            }
        }

        private void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            AM_TemperatureSensor sample;
            try
            {
                // For "3,1580", parts gives SensorNumber 3 and Temperature 1580, and any fields
                // after the second are ignored. A body without a comma, or a value that is not a
                // number or does not fit in a short, throws. The catch then reports the message
                // and leaves LastSample as it was.
                string[] parts = Encoding.ASCII.GetString(e.Body).Split(',');
                sample = new AM_TemperatureSensor
                {
                    SensorNumber = short.Parse(parts[0], CultureInfo.InvariantCulture),
                    Temperature = short.Parse(parts[1], CultureInfo.InvariantCulture)
                };
            }
            catch (Exception ex)
            {
                ChangeStatus(ex.Message);
                return;
            }
            LastSample = sample;
            ChangeStatus("Data Retrieved");
        }

        /// <summary>
        /// Success and failure raise the same event with empty arguments, so subscribers read
        /// LastStatus and LastSample to tell which one happened.
        /// </summary>
        private void ChangeStatus(string status)
        {
            LastStatus = status;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

// Stand-in for the temperature sensors of the furnace, written for this project: publishes their
// readings, read from a file, to the RabbitMQ queue "AM_TemperatureSensors" that
// AM_TemperatureSensors_ConnectionManager consumes, one message a reading, "sensorNumber,temperature"
// in ASCII. It uses Mono's own RabbitMQ.Client, as the consumer does.

using System;
using System.Globalization;
using System.IO;
using System.Text;
using RabbitMQ.Client;

namespace Stubs
{
    public static class SensorPublisher
    {
        private const string QueueName = "AM_TemperatureSensors";

        /// <summary>
        /// Publishes every reading of the file (one "sensorNumber,temperature" a line; blank lines
        /// and lines starting with # are skipped) to the broker on 127.0.0.1:port as guest, and
        /// returns how many it published.
        /// </summary>
        public static int Publish(string file, int port)
        {
            var factory = new ConnectionFactory
            {
                Endpoint = new AmqpTcpEndpoint("127.0.0.1", port),
                UserName = "guest",
                Password = "guest"
            };
            IConnection connection = factory.CreateConnection();
            try
            {
                IModel channel = connection.CreateModel();
                channel.QueueDeclare(QueueName, true);
                int count = 0;
                foreach (string line in File.ReadAllLines(file))
                {
                    string text = line.Trim();
                    if (text.Length == 0 || text.StartsWith("#"))
                    {
                        continue;
                    }
                    string[] parts = text.Split(',');
                    if (parts.Length != 2)
                    {
                        throw new FormatException("Not a reading (sensorNumber,temperature): " + text);
                    }
                    short sensor = short.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                    short temperature = short.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    byte[] body = Encoding.ASCII.GetBytes(sensor.ToString(CultureInfo.InvariantCulture) + "," + temperature.ToString(CultureInfo.InvariantCulture));
                    channel.BasicPublish("", QueueName, null, body);
                    count++;
                }
                channel.Close();
                return count;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}

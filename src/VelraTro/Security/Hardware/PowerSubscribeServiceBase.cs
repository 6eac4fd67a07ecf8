using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VelraTro.Model;
using VelraTro.Security.Model;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace VelraTro.Security.Hardware
{
    /// <summary>
    /// Base of the power box services: subscribes boxes and stores what they report in the
    /// platform's SQLite store.
    /// </summary>
    public abstract class PowerSubscribeServiceBase : IDependency
    {
        // One column of table PowerItem for each property
        private static readonly PropertyInfo[] _powerProperties = typeof(PowerItem).GetProperties();

        private readonly string _connectionString;

        /// <summary>
        /// Takes the connection string "Security" and creates the tables that are missing.
        /// </summary>
        protected PowerSubscribeServiceBase(IServiceProvider provider)
        {
            _connectionString = provider.GetRequiredService<IConfiguration>()
                .GetConnectionString("Security") ?? "Data Source=security.db";

            string columns = string.Join(", ", _powerProperties.Select(p =>
                p.Name + (p.PropertyType == typeof(decimal) ? " REAL" : " TEXT")));
            ExecuteAsync("CREATE TABLE IF NOT EXISTS DeviceOnline (Channel TEXT NOT NULL, Type TEXT NOT NULL, "
                + "Time TEXT NOT NULL, PRIMARY KEY (Channel, Type));"
                + $"CREATE TABLE IF NOT EXISTS PowerItem ({columns});", _ => { }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Subscribes each channel in turn.
        /// </summary>
        public async Task SubscribeAsync(params string[] channels)
        {
            foreach (string channel in channels)
            {
                await SubscribeDeviceAsync(channel);
            }
        }

        /// <summary>
        /// Subscribes one box.
        /// </summary>
        protected abstract Task SubscribeDeviceAsync(string channel);

        /// <summary>
        /// Records the box as online; the newest message replaces the time of the one before.
        /// </summary>
        protected Task SetDeviceOnlineAsync(DeviceOnlineRequest request)
            => ExecuteAsync("INSERT INTO DeviceOnline (Channel, Type, Time) VALUES ($channel, $type, $time) "
                + "ON CONFLICT (Channel, Type) DO UPDATE SET Time = excluded.Time", parameters =>
                {
                    parameters.AddWithValue("$channel", request.Channel);
                    parameters.AddWithValue("$type", request.Type.ToString());
                    parameters.AddWithValue("$time", request.Time);
                });

        /// <summary>
        /// Stores one power record.
        /// </summary>
        protected Task WriteAsync(PowerItem item)
            => ExecuteAsync($"INSERT INTO PowerItem ({string.Join(", ", _powerProperties.Select(p => p.Name))}) "
                + $"VALUES ({string.Join(", ", _powerProperties.Select(p => "$" + p.Name))})", parameters =>
                {
                    foreach (var property in _powerProperties)
                    {
                        parameters.AddWithValue("$" + property.Name, property.GetValue(item) ?? DBNull.Value);
                    }
                });

        private async Task ExecuteAsync(string sql, Action<SqliteParameterCollection> addParameters)
        {
            using var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            addParameters(command.Parameters);
            await command.ExecuteNonQueryAsync();
        }
    }
}

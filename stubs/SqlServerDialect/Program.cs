// Stand-in for SQL Server's dialect: SQL Server can't be had on this machine, so MariaDB holds the data.
// This small proxy sits between MariaDB's ODBC driver and MariaDB (MySQL protocol, no TLS) and rewrites,
// in each command packet (sequence id 0, COM_QUERY or COM_STMT_PREPARE), only the pieces of SQL Server's
// dialect that the service's SQL uses and MariaDB does not accept. Everything else passes byte for byte.
// Usage: SqlServerDialect <listen port> <MariaDB port>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

static class Program
{
    static readonly Regex GetDate = new Regex(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex ConvertDateTime = new Regex(@"\bCONVERT\s*\(\s*DATETIME\s*,\s*('[^']*')\s*,\s*102\s*\)", RegexOptions.IgnoreCase);
    // month/day/year hour:minute:second, with or without AM/PM, as DateTime.ToString() writes it (SQL Server's mdy)
    static readonly Regex MdyDate = new Regex(@"'(\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}:\d{2}(?: [AP]M)?)'", RegexOptions.IgnoreCase);
    static readonly string[] MdyFormats = { "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt" };

    static void Main(string[] args)
    {
        int upstreamPort = int.Parse(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client, upstreamPort));
        }
    }

    static async Task Serve(TcpClient client, int upstreamPort)
    {
        using (client)
        using (var server = new TcpClient())
        {
            try
            {
                await server.ConnectAsync(IPAddress.Loopback, upstreamPort);
                Stream fromClient = client.GetStream(), toServer = server.GetStream();
                Task down = toServer.CopyToAsync(fromClient);
                async Task Up()
                {
                    byte[] header = new byte[4];
                    while (await ReadFull(fromClient, header, 4))
                    {
                        int length = header[0] | header[1] << 8 | header[2] << 16;
                        byte[] payload = new byte[length];
                        if (!await ReadFull(fromClient, payload, length)) break;
                        if (header[3] == 0 && length > 0 && (payload[0] == 0x03 || payload[0] == 0x16) && length < 0xFFFFFF)
                        {
                            string sql = Encoding.UTF8.GetString(payload, 1, length - 1);
                            string rewritten = Rewrite(sql);
                            if (rewritten != sql)
                            {
                                payload = new[] { payload[0] }.Concat(Encoding.UTF8.GetBytes(rewritten)).ToArray();
                                for (int i = 0; i < 3; i++) header[i] = (byte)(payload.Length >> 8 * i);
                            }
                        }
                        await toServer.WriteAsync(header, 0, 4);
                        await toServer.WriteAsync(payload, 0, payload.Length);
                    }
                }
                await Task.WhenAny(Up(), down);
            }
            catch (IOException) { }
            catch (SocketException) { }
        }
    }

    static string Rewrite(string sql)
    {
        sql = MdyDate.Replace(sql, m => DateTime.TryParseExact(m.Groups[1].Value, MdyFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
            ? "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : m.Value);
        sql = ConvertDateTime.Replace(sql, "CAST($1 AS DATETIME)");
        return GetDate.Replace(sql, "NOW()");
    }

    static async Task<bool> ReadFull(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0; read < count;)
        {
            int n = await stream.ReadAsync(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }
}

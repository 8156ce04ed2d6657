/*
 * Runs as a command-line PRTG sensor against a NetApp server. It declares the accepted arguments,
 * parses them, connects, and lists the objects of the kind named by the Action argument. The
 * listing is built as a <PRTG> XML block with one element per object, named after the action and
 * holding the object's name and identifier. When nothing is found or a step throws, a Prtg message
 * is built instead, and whatever was built is written to the console from the single finally
 * block, including on the early returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lordalix.Xml;
using Lordalix.Config;
using NetApp.Manage;
using NetAppOntapAPI;
using Lordalix.Logging;
using NetAppUtils;
using System.Net;

namespace Lordalix
{
    class Program
    {

        static void Main(string[] args)
        {
            StringBuilder result = new StringBuilder();
            Prtg output = null;
            Lordalix.Config.Config config = Lordalix.Config.Config.Instance;

            // Define the parameters
            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true, true));
            config.Items.Add(new ConfigItem("User", "user", "The user to login", true, true));
            config.Items.Add(new ConfigItem("Password", "password", "The password for login", true, true));
            config.Items.Add(new ConfigItem("Action", "act", "The Action, the sensor is supposed to perform", true, true));

            // Port defaults to 443 and is limited to 1–65535. HTTPS defaults to 1 and is later
            // passed to Convert.ToBoolean, so a nonzero integer means true.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItemInteger("HTTPS", "https", "Use secure connection via HTTPS", 1));
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            config.Items.Add(new ConfigItem("Debug", "debug", "Path to debug log", false, true));

            // On failure parseArguments hands back its message in error. It is printed at once,
            // and Main returns before any connection or logger is created.
            if (config.parseArguments(args, out string error) == false)
            {
                // There was something wrong with the arguments

                output = new Prtg("Error " + error, true);
                Console.WriteLine(output);
                return;
            }

            string host = config["Host"] as string;
            string user = config["User"] as string;
            string password = config["Password"] as string;
            string action = config["Action"] as string;
            int port = (int)config["port"];
            bool https = Convert.ToBoolean(config["https"]);
            int timeout = (int)config["Timeout"];
            Logger logger = Utils.CreateLogger(config);

            try
            {
                NetAppServer server = new NetAppServer(config, ref logger);
                // The version data comes back as string dictionaries. A missing key throws
                // KeyNotFoundException, which lands in the general catch below and is reported as
                // "Error: ...".
                Dictionary<string, string> version = server.getVersion();
                int gen = Utils.Convert<int>(version["generation"], "gen");
                int major = Utils.Convert<int>(version["major"], "major");
                int minor = Utils.Convert<int>(version["minor"], "minor");

                version = server.getAPIVersion();
                int api_major = Utils.Convert<int>(version["major-version"], "api_major");
                int api_minor = Utils.Convert<int>(version["minor-version"], "api_minor");

                Dictionary<string, string> instances = null;
                // Each recognised action fills instances with name-to-value pairs from a different
                // server call. "nic" is the only action that writes its own output and leaves
                // early.
                switch (action)
                {
                    case "system":
                        instances = server.getInstances(NetAppOntapAPI.API.NetAppObjects.System);
                        break;
                    case "aggr":
                        instances = server.getInstances(NetAppOntapAPI.API.NetAppObjects.Aggregate);
                        break;
                    case "disk":
                        instances = server.getInstances(NetAppOntapAPI.API.NetAppObjects.Disk);
                        break;
                    case "nic":
                        // Each NIC value holds two fields joined by '|'. For example, "A|B"
                        // becomes LinkState A and UUID B.
                        instances = server.getNicInstances();
                        if (instances.Count == 0)
                        {
                            output = new Prtg("Could not find any \"" + action + "\" objects");
                        }
                        else
                        {
                            result.Append("<PRTG>");
                            foreach (KeyValuePair<string, string> item in instances)
                            {
                                // HtmlEncode escapes characters such as <, & and quotes, so names
                                // and values cannot break the surrounding markup.
                                result.Append(String.Format("<{0}><Name>{1}</Name><LinkState>{2}</LinkState><UUID>{3}</UUID></{0}>"
                                                            , WebUtility.HtmlEncode(action), WebUtility.HtmlEncode(item.Key), WebUtility.HtmlEncode(item.Value.Split('|')[0]), WebUtility.HtmlEncode(item.Value.Split('|')[1])
                                                            ));

                            }
                            result.Append("</PRTG>");
                        }
                        // Returning here still runs the finally block, which prints either the NIC
                        // listing or the "could not find" message.
                        return;
                    case "volume":
                        instances = server.getVolumes();
                        break;
                    case "lun":
                        instances = server.getLuns();
                        break;
                    case "lif":
                        instances = server.getInstances(NetAppOntapAPI.API.NetAppObjects.NetworkInterface);
                        break;
                    case "snapshot":
                        instances = server.getSnapshots();
                        break;
                    case "snapmirror":
                        instances = server.GetSnapMirrors();
                        break;
                }

                // This is the shared path for every action except "nic". An empty result produces
                // a plain Prtg message instead of an empty <PRTG> block.
                if (instances.Count == 0)
                {
                    output = new Prtg(String.Format("Could not find any \"{0}\" objects", action));
                }
                else
                {
                    result.Append("<PRTG>");
                    foreach (KeyValuePair<string, string> item in instances)
                    {
                        result.Append(String.Format("<{0}><Name>{1}</Name><UUID>{2}</UUID></{0}>"
                                                    , WebUtility.HtmlEncode(action), WebUtility.HtmlEncode(item.Key), WebUtility.HtmlEncode(item.Value)
                                                    ));

                    }
                    result.Append("</PRTG>");
                }
            }
            catch (System.TimeoutException e)
            {
                // Each handler only records its message and returns; the printing is done in
                // finally. The NetApp-specific exceptions are listed before Exception, so each
                // keeps its own prefix rather than falling into the general handler.
                output = new Prtg("Timeout" + e.Message, true);
                return;
            }
            catch (NaAuthException e)
            {
                output = new Prtg(Utils.ExceptionAuthenticationError + ". " + e.Message, true);
                return;
            }
            catch (NaApiFailedException e)
            {
                output = new Prtg("API failed (" + e.Message + ")", true);
                return;
            }
            catch (NaProtocolException e)
            {
                output = new Prtg("Protocol Error " + e.Message, true);
                return;
            }
            catch (Exception e)
            {
                output = new Prtg("Error: " + e.Message, true);
                return;
            }
            finally
            {
                // This runs on success, on the "nic" return and after every catch. The built XML
                // is printed first, then any Prtg message.
                if (result.Length > 0) Console.WriteLine(result);
                if (output != null) Console.WriteLine(output);
            }
        }
    }
}

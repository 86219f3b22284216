/*
 * Runs an OpcUaServer in process and adds a namespace with an integer variable and a method under
 * the Objects folder. The tests check the server on its own, and a client reading, writing and
 * calling those nodes. They also check node ids built from a Guid or from bytes, and the errors
 * for an unreachable server and an unknown node. Using blocks dispose each server at the end of
 * its test.
 */
using System;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Foundation.OpcUa;
using Evtetix.Cvb.Foundation.OpcUa.Namespace0;
using Xunit;
using DataType = Evtetix.Cvb.Foundation.OpcUa.DataType;

namespace Evtetix.Tests
{
    /// <summary>
    /// OPC UA jobs against the in-process server of the CVOpcUa stand-in; each test has its own
    /// port, as a started server is found by its URL.
    /// </summary>
    public class OpcUaTests
    {
        [Fact]
        public void ServerKeepsNamespacesNodesAndValuesAndStartsAndStops()
        {
            using (var server = new OpcUaServer(48401))
            using (var objectsId = FolderObjectId.Objects)
            {
                // Namespace indices 0 and 1 are fixed by OPC UA, so the first added namespace gets
                // 2.
                int ns = server.Namespaces.Add("urn:evtetix:tests:server");
                var objects = server.Nodes[objectsId];
                var counter = new ServerIntegerNode(ns, "Counter", default(VariableType), objects);
                server.Nodes.Add(counter);
                var reset = new ServerMethodNode(ns, "Reset", objects);
                reset.InputParameters.Add("to", DataType.Int32);
                server.Nodes.Add(reset);
                counter.Value = 41;

                Assert.Equal(2, ns);
                // String identifiers print as ns=<index>;s=<name>.
                Assert.Equal("ns=2;s=Counter", counter.NodeId.ToString());
                Assert.Equal(41, counter.Value);
                Assert.Equal("Reset", reset.BrowseName);
                // a node id is taken once per server
                Assert.Throws<CvbException>(() => server.Nodes.Add(new ServerIntegerNode(ns, "Counter", default(VariableType), objects)));
                // The state before Start is kept and compared after Stop, so Stop must return the
                // server to it.
                var stopped = server.State;
                server.Start();
                Assert.NotEqual(stopped, server.State);
                server.Stop();
                Assert.Equal(stopped, server.State);
            }
        }

        [Fact]
        public void ClientBrowsesReadsWritesAndCallsTheServersNodes()
        {
            using (var server = new OpcUaServer(48402))
            using (var objectsId = FolderObjectId.Objects)
            {
                int ns = server.Namespaces.Add("urn:evtetix:tests:client");
                var objects = server.Nodes[objectsId];
                var counter = new ServerIntegerNode(ns, "Counter", default(VariableType), objects);
                server.Nodes.Add(counter);
                counter.Value = 7;
                int reads = 0, writes = 0;
                // Client accesses raise these events; the server-side read of counter.Value after
                // the client's write raises none, so the counts stay at one read and one write.
                counter.Read += (s, e) => reads++;
                counter.Written += (s, e) => writes++;
                var scale = new ServerMethodNode(ns, "Scale", objects);
                scale.InputParameters.Add("value", DataType.Int64);
                scale.InputParameters.Add("factor", DataType.Double);
                scale.OutputParameters.Add("product", DataType.Double);
                object[] seen = null;
                scale.Called += (s, e) =>
                {
                    seen = e.InputArguments.ToArray();
                    // Arguments arrive typed by their declared parameters, Int64 as long and
                    // Double as double, so 3 * 2.5 gives 7.5.
                    e.OutputArguments[0] = (long)e.InputArguments[0] * (double)e.InputArguments[1];
                };
                server.Nodes.Add(scale);
                server.Start();

                using (var client = new OpcUaClient(server.Url))
                {
                    // Children are listed in the order they were added.
                    Assert.Equal(new[] { "Counter", "Scale" }, client.Nodes[objectsId].BrowseChildren().Select(n => n.BrowseName));
                    // The client looks nodes up by namespace index and string name; the cast needs
                    // the variable to come back as an integer node.
                    var value = (IIntegerNode)client.Nodes[ns, "Counter"];
                    Assert.Equal(7, value.Value);
                    value.Value = 12;
                    Assert.Equal(12, counter.Value);
                    Assert.Equal(new[] { 1, 1 }, new[] { reads, writes });

                    var method = (IClientMethodNode)client.Nodes[ns, "Scale"];
                    // The int 3 passed by the client reaches the handler as 3L, converted to the
                    // declared Int64.
                    Assert.Equal(new object[] { 7.5 }, method.Execute(3, 2.5));
                    Assert.Equal(new object[] { 3L, 2.5 }, seen);

                    server.Stop();
                    // Stopping the server faults the connected client, after which reads throw
                    // CvbException.
                    Assert.Equal(ClientState.Faulted, client.State);
                    Assert.Throws<CvbException>(() => value.Value);
                }
            }
        }

        [Fact]
        public void GuidAndOpaqueNodeIdsReadBackWhatTheyWereCreatedWith()
        {
            var guid = Guid.Parse("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");
            using (var id = new GuidNodeId(2, guid))
            using (var same = new GuidNodeId(2, guid))
            using (var opaque = new OpaqueNodeId(2, new byte[] { 1, 2, 3 }))
            {
                Assert.Equal(guid, id.Identifier);
                // Two ids made from the same namespace and Guid compare equal as values.
                Assert.True(id.Equals(same));
                Assert.Equal(new byte[] { 1, 2, 3 }, opaque.Identifier);
            }
        }

        [Fact]
        public void ReadingANodeTheServerDoesNotHaveFails()
        {
            using (var server = new OpcUaServer(48403))
            {
                int ns = server.Namespaces.Add("urn:evtetix:tests:missing");
                // a server is reached only while started
                Assert.Throws<CvbException>(() => new OpcUaClient(server.Url));
                server.Start();
                using (var client = new OpcUaClient(server.Url))
                {
                    var error = Assert.Throws<CvbException>(() => client.Nodes[ns, "Missing"]);
                    // The error names the missing node's id in its string form.
                    Assert.Contains("ns=2;s=Missing", error.Message);
                }
            }
        }
    }
}

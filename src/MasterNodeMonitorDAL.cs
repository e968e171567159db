/*
 * Tracks cluster nodes and their resource usage in two tables, NodeDiscovery and NodeMonitorData.
 * initialize records whether this process is the master node and creates both tables only when it
 * is. DiscoverNode then reads discovery rows and AddNodeResourceStatistic appends usage samples,
 * both through the inherited Query and Execute helpers.
 */
using System;
using System.Collections.Generic;

using ValtaTo.DataTransferObjects;


namespace ValtaTo.DataLayer
{
    public class MasterNodeMonitorDAL : BaseDAL
    {
        /// <summary>
        /// Set by initialize, which reads it to decide whether to create the master tables.
        /// </summary>
        static bool isMasterNode;
        public static void initialize(bool isMaster)
        {
            isMasterNode = isMaster;
            if (isMasterNode)
                InitMasterNodeTables();
        }

        public static List<DTO_NodeDetails> DiscoverNode(Guid nodeid, string IP)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("nodeid", nodeid);
            dict.Add("nodeip", IP);
            // Both the node GUID and the IP must match, so a known node that reports from a new
            // address gets an empty list.
            List<DTO_NodeDetails> DiscoveryDetails = Query<DTO_NodeDetails>(@"Select distinct * from nodediscovery  
                                 where nodeid = @nodeid 
                                   and nodeip =@nodeip", dict);
            return DiscoveryDetails;
        }

        private static void InitMasterNodeTables()
        {
            string sql = "";
            // The nodeid column is unique, so each node GUID can have only one discovery row.
            sql = @"create table NodeDiscovery(
                        ID int identity(1,1) ,
                        nodeid UNIQUEIDENTIFIER unique,
                        nodename varchar(50),
                        nodeip varchar(25),
                        nodetype varchar(20),
                        ts_ping datetime,
                        )";
            SchemaInitDAL.check_create_table("NodeDiscovery", sql);

            // fk_node is an int column. CPU and memory values are required, while the four disk
            // columns accept null.
            sql = @"create table NodeMonitorData(
                        ID int identity(1,1) ,
                        fk_node int not null,
                        ts_event datetime not null,
                        val_CPU float not null,
                        val_memory float not null, 
                        val_Disk1 float  null,
                        val_disk2 float null,
                        val_disk3 float null,
                        val_disk4 float null,
                        )";
            SchemaInitDAL.check_create_table("NodeMonitorData", sql);
        }

        public static bool AddNodeResourceStatistic(DTO_NodeStatistics statistic)
        {
            Dictionary<string, object> paraVals = new Dictionary<string, object>();
            // The value of statistic.ID is what goes into the fk_node column.
            paraVals.Add("nodeid", statistic.ID);
            paraVals.Add("eventts", statistic.ts_event);
            paraVals.Add("cpu", statistic.CPUUsage);
            paraVals.Add("memory", statistic.MemoryUsage);
            paraVals.Add("disk1", statistic.Disk1Usage);
            paraVals.Add("disk2", statistic.Disk2Usage);
            paraVals.Add("disk3", statistic.Disk3Usage);
            paraVals.Add("disk4", statistic.Disk4Usage);
            // The method returns true only when Execute returns exactly 1, and false for any other
            // result.
            return (Execute($@"INSERT INTO NodeMonitorData(fk_node,ts_event,val_CPU,val_memory,val_Disk1,val_disk2,val_disk3,val_disk4)
                                 Values (@nodeid,@eventts, @cpu, @memory, @disk1,@disk2,@disk3,@disk4)", paraVals, 0) == 1) ? true : false;

        }
    }
}

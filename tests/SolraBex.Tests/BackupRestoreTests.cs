using System;
using System.Collections.Generic;
using System.IO;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using SQLite;
using Xunit;

namespace SolraBex.Tests
{
    public class BackupRestoreTests
    {
        static readonly ICustomerInfo Customer = CustomerInfo.CreateFromPandaProfileResponse(
            new PandaGetUserProfileResponse { user_id = "T3CUSTOMER", name = "Test", email = "t3@example.com" });

        static string TempFolder()
        {
            var path = Path.Combine(TestEnvironment.Home, "t3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void TheNodeTableStoresANodeThroughItsMapperAndRefusesADuplicateKey()
        {
            var path = Path.Combine(TempFolder(), CloudDriveDatabase.DatabaseName);
            var db = new CloudDriveDatabase(Customer, new AppInfo(), path);
            var node = new Node { NodeId = "n1", Name = "Holiday.jpg", Kind = "FILE", Status = NodeStatus.Available, Parents = new List<string> { "root" }, Labels = new List<string>() };
            node.ContentProperties.MD5 = "abc";
            node.ContentProperties.Size = 42;

            Assert.True(db.SaveNode(node));
            var read = db.GetNodeByNodeId("n1");
            Assert.Equal(("Holiday.jpg", "FILE", "abc", 42L), (read.Name, read.Kind, read.ContentProperties.MD5, read.ContentProperties.Size));
            Assert.Equal(new[] { "root" }, read.Parents);
            Assert.Equal("n1", db.GetChildNodes("root")[0].NodeId);

            using var conn = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite);
            Assert.Throws<UniqueConstraintViolationException>(() => conn.Insert(node));
        }
    }
}

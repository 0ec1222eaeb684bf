using Caldevan.Data.SqlClient;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class ProviderSmokeTests
    {
        private readonly StandInServer _server;

        public ProviderSmokeTests(StandInServer server) { _server = server; }

        [Fact]
        public void ReadsTheSeededBillingTable()
        {
            using (var connection = new PsqlConnection(_server.ConnectionString("DEMODATA")))
            {
                connection.Open();
                using (var command = new PsqlCommand("SELECT Student_ID, Comments FROM Billing WHERE Student_ID = 100062607", connection))
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Student_ID", reader.GetName(0));
                    Assert.Equal(100062607, System.Convert.ToInt64(reader.GetValue(0)));
                }
            }
        }
    }
}

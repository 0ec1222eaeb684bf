/*
 * Supplies the provider-specific objects that the common session layer asks for: sessions,
 * connection options parsed from a connection string, metadata factories, and the license provider
 * type. The static constructor builds one shared instance, and each PsqlSession passes it to its
 * base constructor.
 */
using MiviTra.Common;
using MiviTra.License;

namespace Caldevan.Data.SqlClient
{
  // PsqlSessionFactory
  sealed class PsqlSessionFactory : CommonSessionFactory
  {
    ///////////
    // Public Members
    //

    internal static PsqlSessionFactory SingletonInstance;

    static PsqlSessionFactory()
    {
      SingletonInstance = new PsqlSessionFactory();
    }

    internal PsqlSessionFactory() :
      base(PsqlCounters.SingletonInstance) { }
    
    protected override CommonSession CreateSession(
      CommonConnectionOptions connectionOptions,
      CommonIdentity identity,
      int             sessionId)
    {
      // The options are cast with "as", so options of any other type reach PsqlSession as null.
      return new PsqlSession(connectionOptions as PsqlConnectionOptions, sessionId);
    }
    
    internal override CommonConnectionOptions CreateConnectionOptions(string connectionString)
    {
      return new PsqlConnectionOptions(connectionString);
    }

    protected override LicProviderType ProviderType
    {
      get { return LicProviderType.Caldevan; }
    }
    
    internal override CommonMetaDataFactory CreateMetaDataFactory(CommonSession session)
    {
      return new PsqlMetaDataFactory();
    }
  }
}

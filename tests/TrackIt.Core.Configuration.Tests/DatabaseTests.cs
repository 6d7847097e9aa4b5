/*
 * Opens two sessions from one DatabaseSessionManager in turn and checks that each runs a
 * parameterized SQL query on the server.
 */
using System;
using NHibernate;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using Xunit;

namespace TrackIt.Core.Configuration.Tests
{
	public class DatabaseTests
	{
		[Fact]
		public void EachSessionOfAManagerRunsAQueryOnTheServer()
		{
			DatabaseSessionManager manager = new DatabaseSessionManager();

			for (int value = 20; value < 22; value++)
			{
				using (ISession session = manager.OpenSession())
				{
					// Values 20 and 21 must give 40 and 42.
					object result = session.CreateSQLQuery("select :value * 2").SetInt32("value", value).UniqueResult();
					Assert.Equal(value * 2, Convert.ToInt32(result));
				}
			}
		}
	}
}

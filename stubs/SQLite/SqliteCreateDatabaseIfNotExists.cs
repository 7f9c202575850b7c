// Stand-in for SqliteCreateDatabaseIfNotExists of the SQLite.CodeFirst package (not served here).
// It builds the store model from the DbModelBuilder, with the tables and columns named as Entity
// Framework 6 names them, and creates each table that does not exist yet with its primary key and
// the foreign keys of its relations, in one transaction on the context's connection.
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace SQLite.CodeFirst
{
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        private readonly DbModelBuilder _modelBuilder;

        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
            _modelBuilder = modelBuilder;
        }

        public void InitializeDatabase(TContext context)
        {
            var container = _modelBuilder.Build(context.Database.Connection).StoreModel.Container;
            using (var transaction = context.Database.BeginTransaction())
            {
                foreach (var entitySet in container.EntitySets)
                {
                    var relations = container.AssociationSets
                        .Where(set => set.ElementType.Constraint != null
                            && set.AssociationSetEnds[set.ElementType.Constraint.ToRole.Name].EntitySet == entitySet);
                    context.Database.ExecuteSqlCommand(CreateTable(entitySet, relations));
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// A single store-generated key becomes SQLite's INTEGER PRIMARY KEY, so that it takes the
        /// row id; other keys become a PRIMARY KEY clause.
        /// </summary>
        private static string CreateTable(EntitySet entitySet, IEnumerable<AssociationSet> relations)
        {
            var keys = entitySet.ElementType.KeyProperties;
            bool rowIdKey = keys.Count == 1 && keys[0].StoreGeneratedPattern == StoreGeneratedPattern.Identity;

            var lines = entitySet.ElementType.Properties.Select(property =>
                rowIdKey && property == keys[0]
                    ? Quote(property.Name) + " INTEGER PRIMARY KEY"
                    : Quote(property.Name) + " " + property.TypeName + (property.Nullable ? "" : " NOT NULL")).ToList();
            if (!rowIdKey)
                lines.Add("PRIMARY KEY (" + QuoteAll(keys) + ")");
            foreach (var relation in relations)
            {
                var constraint = relation.ElementType.Constraint;
                lines.Add("FOREIGN KEY (" + QuoteAll(constraint.ToProperties) + ") REFERENCES "
                    + Quote(relation.AssociationSetEnds[constraint.FromRole.Name].EntitySet.Table)
                    + " (" + QuoteAll(constraint.FromProperties) + ")"
                    + (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : ""));
            }
            return "CREATE TABLE IF NOT EXISTS " + Quote(entitySet.Table) + " (" + string.Join(", ", lines) + ")";
        }

        private static string QuoteAll(IEnumerable<EdmProperty> properties)
        {
            return string.Join(", ", properties.Select(property => Quote(property.Name)));
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}

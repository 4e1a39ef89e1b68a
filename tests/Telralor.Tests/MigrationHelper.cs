using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using TELRALOR.Common.Data;

namespace Telralor.Tests
{
    /// <summary>
    /// Applies AuroraDataContext's migrations to a file. Mono has no WPF, so some types of
    /// TELRALOR.Common cannot load and EF Core's scan of the assembly fails; this scan skips them.
    /// </summary>
    internal class MigratingContext : AuroraDataContext
    {
        public MigratingContext(string dbPath) : base(dbPath) { }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);
            // EF Core's migration lookup is replaced so that it uses the scan below.
            optionsBuilder.ReplaceService<IMigrationsAssembly, LoadableMigrationsAssembly>();
        }
    }

    internal class LoadableMigrationsAssembly : MigrationsAssembly
    {
        /// <summary>
        /// The assembly is scanned once, on first use of this type.
        /// </summary>
        private static readonly TypeInfo[] Types = LoadableTypes(typeof(AuroraDataContext).Assembly);

        public LoadableMigrationsAssembly(ICurrentDbContext currentContext, IDbContextOptions options,
            IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger) { }

        /// <summary>
        /// Only migrations for AuroraDataContext that carry an id are taken, keyed and ordered by
        /// that id.
        /// </summary>
        public override IReadOnlyDictionary<string, TypeInfo> Migrations =>
            Types.Where(t => t.IsSubclassOf(typeof(Migration))
                             && t.GetCustomAttribute<DbContextAttribute>()?.ContextType == typeof(AuroraDataContext))
                 .Select(t => (Id: t.GetCustomAttribute<MigrationAttribute>()?.Id, Type: t))
                 .Where(m => m.Id != null)
                 .OrderBy(m => m.Id)
                 .ToDictionary(m => m.Id, m => m.Type);

        public override ModelSnapshot ModelSnapshot => null;

        private static TypeInfo[] LoadableTypes(Assembly assembly)
        {
            // ReflectionTypeLoadException holds the types that did load, with null for each that
            // did not.
            try { return assembly.DefinedTypes.ToArray(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).Select(t => t.GetTypeInfo()).ToArray(); }
        }
    }
}

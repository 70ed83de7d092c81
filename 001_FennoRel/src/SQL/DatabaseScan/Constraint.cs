/*
 * Describes scanned database constraints: a base holding the owning table, column and
 * included-column lists and an optional filter, with default, unique and nonclustered variants.
 */
using System.Collections.Generic;

namespace FennoRel.SQL.DatabaseScan
	{
	public abstract class Constraint : DatabaseObject
		{
		public Constraint()
			{
			// Both lists start empty, so callers can add columns without null checks.
			Columns = new List<Column>();
			Includes = new List<Column>();
			}

		public Table Table { get; set; }
		public List<Column> Columns { get; set; }
		public List<Column> Includes { get; set; }
		public string FilterDefinition { get; set; }

		public string ScriptConstraint()
			{
			// The code generator receives this whole constraint and builds its script.
			return CodeGenerator.GeneratedConstraintScript(this);
			}
		}

	public class NonClustredConstraint : Constraint
		{
		public NonClustredConstraint()
			{
			}
		}

	public class DefaultConstraint : Constraint
		{
		public string Value { get; set; }
		
		public DefaultConstraint()
			{
			}
		}

	public class UniqueConstraint : Constraint
		{
		public UniqueConstraint()
			{
			}
		}
	}

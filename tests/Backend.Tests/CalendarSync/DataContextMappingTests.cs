/*
 * Reads the LINQ to SQL mapping of FennoRelDataContext and checks that it holds together, without
 * running a query. Every table must have columns and association keys must pair up. The stored
 * functions must be exactly the expected set. The CapUsed to TaskRe to Task chain must reach the
 * right tables through the right keys. The last test uses the entity classes alone, with no
 * context, to show that association setters update both ends.
 */
using System.Data.Linq.Mapping;
using System.Linq;
using CalendarSync;
using Xunit;

namespace Backend.Tests.CalendarSync
{
    public class DataContextMappingTests
    {
        private static MetaModel Model()
        {
            return new FennoRelDataContext("Data Source=127.0.0.1;Initial Catalog=wbMaster;Integrated Security=True").Mapping;
        }

        [Fact]
        public void EveryTableAssociationAndFunctionMaps()
        {
            MetaModel model = Model();

            foreach (MetaTable table in model.GetTables())
            {
                Assert.NotEmpty(table.RowType.DataMembers);
                foreach (MetaAssociation association in table.RowType.Associations)
                {
                    Assert.Equal(association.ThisKey.Count, association.OtherKey.Count);
                    // Only the first key pair is compared: both sides must be value types or both
                    // reference types, so an int key against a string key fails.
                    Assert.Equal(association.ThisKey[0].Type.IsValueType, association.OtherKey[0].Type.IsValueType);
                }
            }

            // The names are sorted, so the two methods named ConversationsAdd sit side by side;
            // adding or removing any mapped function breaks the list.
            Assert.Equal(new[] { "bsDeEncode", "CalendarImportSync", "ConversationsAdd", "ConversationsAdd", "GetSysVal", "GetUserResourceContactList" },
                model.GetFunctions().Select(x => x.Method.Name).OrderBy(x => x));
        }

        [Fact]
        public void WorkersCapUsedQueryJoinsThroughTaskResToTask()
        {
            MetaModel model = Model();

            MetaAssociation toTaskRe = model.GetMetaType(typeof(CapUsed)).Associations.Single();
            Assert.Equal("dbo.TaskRes", toTaskRe.OtherType.Table.TableName);
            Assert.Equal("RefId", toTaskRe.ThisKey.Single().MappedName);
            Assert.Equal("TaskResId", toTaskRe.OtherKey.Single().MappedName);
            Assert.True(toTaskRe.IsForeignKey);

            MetaAssociation toTask = model.GetMetaType(typeof(TaskRe)).Associations.Single(x => x.OtherType.Type == typeof(Task));
            Assert.Equal("dbo.Task", toTask.OtherType.Table.TableName);
            // Going to the other end and back must return this same association object, which
            // shows the two ends are paired.
            Assert.Same(toTask, toTask.OtherMember.Association.OtherMember.Association);

            Assert.Equal(new[] { "dbo.AbsenceExternalLink", "dbo.CapUsed", "dbo.ResourceActivityExternalLink", "dbo.Task" },
                new[] { typeof(AbsenceExternalLink), typeof(CapUsed), typeof(ResourceActivityExternalLink), typeof(Task) }
                    .Select(x => model.GetTable(x).TableName));
        }

        [Fact]
        public void AssociationSettersKeepBothSidesInStep()
        {
            var task = new Task { TaskId = 5 };
            var taskRe = new TaskRe { TaskResId = 9 };
            var capUsed = new CapUsed();

            task.TaskRes.Add(taskRe);
            capUsed.TaskRe = taskRe;

            Assert.Same(task, taskRe.Task);
            // Adding to task.TaskRes sets the back reference and copies the key, so TaskId becomes
            // 5.
            Assert.Equal(5, taskRe.TaskId);
            Assert.Contains(capUsed, taskRe.CapUseds);
            Assert.Equal(9, capUsed.RefId);

            capUsed.TaskRe = null;
            Assert.Empty(taskRe.CapUseds);
            // Clearing the reference removes capUsed from the collection and resets the foreign
            // key to its default, 0.
            Assert.Equal(0, capUsed.RefId);
        }
    }
}

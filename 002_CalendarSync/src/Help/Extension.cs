/*
 * Converts between stored import rows (CalendarImport), the shared CalendarEvent model, and the
 * items returned by Exchange and Google Data. It also holds two string helpers. The conversions in
 * the two directions use opposite offsets: loading from the store adds the offset in hours and
 * saving to the store subtracts it, so a round trip gives back the original times. Exchange items
 * are marked as FennoRel, absence or pipeline by searching their category text for the tag
 * constants. Google items are split into one event for each time entry, and each event gets an id
 * that is unique to its occurrence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CalendarSync.Base;
using Google.GData.Calendar;
using Google.GData.Extensions;


namespace CalendarSync.Help
{
    public static class Extension
    {
        /// <summary>
        /// The tags are matched as substrings of the joined category text. Because the absence and
        /// pipeline tags contain FennoRelTag, those events are also flagged IsFennoRel.
        /// </summary>
        public const string FennoRelTag = "FennoRel";
        public const string FennoRelAbsenceTag = "FennoRel Absence";
        public const string FennoRelPipelineTag = "FennoRel Pipeline";

        public static CalendarEvent Convert(this CalendarImport ci, decimal offset)
        {
            return new CalendarEvent
                       {
                           Body = ci.Body,
                           Subject = ci.Subject,
                           EndDate = ci.EndDate == null ? (DateTime?)null : ci.EndDate.Value.AddHours(decimal.ToDouble(offset)),
                           StartDate = ci.StartDate == null ? (DateTime?)null : ci.StartDate.Value.AddHours(decimal.ToDouble(offset)),
                           IsPrivate = ci.IsPrivat,
                           EventId = ci.EventId,
                           ResourceId = ci.ResourceId,
                           AllDayEvent = ci.AllDay,
                           RecordId = ci.RecordId,
                           TaskId = ci.TaskId,
                           IsTask = false,
                           ActionType = (ci.DoCreate ? ActionType.Created : (ci.DoUpdate ? ActionType.Updated : (ci.DoDelete ? ActionType.Deleted : ActionType.None))),
                           IsFennoRel = ci.IsFennoRel,
                           IsAbsence = ci.IsAbsence,
                           AbsenceId = ci.AbsenceId,
                           IsPipeline = ci.IsPipelineActivity,
                           PipelineActivityId = ci.PipelineActivityId,
                       };
        }

        /// <summary>
        /// This reverses the other conversion: with an offset of 2, 12:00 goes back to 10:00. The
        /// action flags are copied only for events that are not FennoRel. For FennoRel events they
        /// are left unset.
        /// </summary>
        public static CalendarImport Convert(this CalendarEvent cEvent, decimal offset)
        {
            var r = new CalendarImport
                        {
                            Body = cEvent.Body,
                            Subject = cEvent.Subject,
                            StartDate = cEvent.StartDate == null ? (DateTime?)null : cEvent.StartDate.Value.AddHours(decimal.ToDouble(-offset)),
                            EndDate = cEvent.EndDate == null ? (DateTime?)null : cEvent.EndDate.Value.AddHours(decimal.ToDouble(-offset)),
                            EventId = cEvent.EventId,
                        };
            if(!cEvent.IsFennoRel)
            {
                r.DoDelete = cEvent.ActionType == ActionType.Deleted;
                r.DoUpdate = cEvent.ActionType == ActionType.Updated;
                r.DoCreate = cEvent.ActionType == ActionType.Created;

            }
            r.IsPrivat = cEvent.IsPrivate;
            r.AppointmentCreated = cEvent.Created;
            r.TaskId = cEvent.TaskId;
            r.ResourceId = cEvent.ResourceId;
            r.AllDay = cEvent.AllDayEvent;
            r.IsRepeating = cEvent.IsRepeating;
            r.IsFennoRel = cEvent.IsFennoRel;
            r.IsTask = cEvent.IsTask;
            r.Priority = cEvent.Priority;
            r.IsAbsence = cEvent.IsAbsence;
            r.AbsenceId = cEvent.AbsenceId;
            r.IsPipelineActivity = cEvent.IsPipeline;
            r.PipelineActivityId = cEvent.PipelineActivityId;
            return r;
            

        }
        public static CalendarEvent Convert(
            this Independentsoft.Exchange.Appointment appointment, int ressId)
        {
            // The categories are joined with ';' and the trailing separator is then removed, so
            // ["A","B"] becomes "A;B". With no categories the text is empty, and every tag flag is
            // false.
            var categories = appointment.Categories.Aggregate(string.Empty,
                                                                     (current, c) => current + (c + ";"));
            categories = categories.EndsWith(";") ? categories.Remove(categories.Length - 1) : categories;
                var calendar = new CalendarEvent
                {
                    Body = appointment.BodyPlainText,
                    Subject = appointment.Subject,
                    EndDate = appointment.EndTime,
                    StartDate = appointment.StartTime,
                    IsPrivate = appointment.IsPrivate,
                    EventId = appointment.ItemId.Id,
                    Categori = categories,
                    ResourceId = ressId,
                    AllDayEvent = appointment.IsAllDayEvent,
                    ModifiedDate = appointment.LastModifiedTime,
                    IsTask = appointment.BusyStatus == Independentsoft.Exchange.BusyStatus.Free,
                    IsFennoRel = categories.Contains(FennoRelTag),
                    IsAbsence = categories.Contains(FennoRelAbsenceTag),
                    IsPipeline = categories.Contains(FennoRelPipelineTag),
                    ActionType = ActionType.None
                };
            // A Tentative appointment gets priority 3 and a TENTATIVE prefix on its subject.
            if(appointment.BusyStatus == Independentsoft.Exchange.BusyStatus.Tentative)
                {
                    calendar.Priority= 3;
                    calendar.Subject =  "TENTATIVE - " + calendar.Subject;
                }
            return calendar;
        }

        public static List<CalendarEvent> Convert(this List<EventEntry> items, int ressId)
        {
            // This list version skips items whose id starts with "Weeknum" and uses only the first
            // time entry of each item. First() throws if an item has no times.
            return items.Where(item => !item.EventId.StartsWith("Weeknum")).Select(item =>
                                                                                  new CalendarEvent()
                                                                                      {
                                                                                          Body = item.Content.Content,
                                                                                          Subject = item.Title.Text,
                                                                                          StartDate =
                                                                                              item.Times.First().
                                                                                              StartTime,
                                                                                          EndDate =
                                                                                              item.Times.First().EndTime,
                                                                                          ResourceId = ressId,
                                                                                          EventId = item.EventId,
                                                                                          AllDayEvent =
                                                                                              item.Times.First().AllDay
                                                                                      }).ToList();
        }

        public static List<CalendarEvent> Convert(this EventEntry item, int ressId)
        {
            var result = new List<CalendarEvent>();
            // This method returns null rather than an empty list for items whose id starts with
            // "Weeknum", so callers must check for null.
            if (item.EventId.StartsWith("Weeknum")) return null;
            foreach (var time in item.Times)
            {
                var gmailEvent = new CalendarEvent()
                                   {
                                       Body = item.Content.Content,
                                       Subject = item.Title.Text,
                                       StartDate =
                                           time.StartTime,
                                       EndDate =
                                           time.EndTime,
                                       ResourceId = ressId,
                                       EventId = item.EventId,
                                       AllDayEvent =
                                           time.AllDay,
                                   };

                // Visibility and transparency are compared with the Google Data schema values for
                // private and transparent. A transparent event is marked as a task.
                gmailEvent.IsPrivate = item.EventVisibility.Value == "http://schemas.google.com/g/2005#event.private";
                var busy = item.EventTransparency.Value;
                gmailEvent.IsTask = busy == "http://schemas.google.com/g/2005#event.transparent";
                // TaskId comes from the extended property named TaskId. If there is no such
                // property the default value is used, and if there is more than one
                // SingleOrDefault throws.
                gmailEvent.TaskId = item.FindExtensions("extendedProperty",
                                                      "http://schemas.google.com/g/2005").OfType
                    <ExtendedProperty>().Where(x => x.Name == "TaskId")
                    .Select(x => x.IntegerValue).SingleOrDefault();
                // The item id is made unique per time entry, so a repeating event gives each
                // occurrence its own id.
                gmailEvent.EventId = gmailEvent.EventId.CustomizeEventId(time.StartTime);
                result.Add(gmailEvent);
            }
            return result;

        }

        /// <summary>
        /// Checks whether the last '_' part of the id already parses in the yyyyMMddTHHmmssZ
        /// format. If it does, the id is returned unchanged, so calling this twice never adds a
        /// second suffix. Otherwise "abc" becomes "abc_" followed by the UTC start time in that
        /// format.
        /// </summary>
        public static string CustomizeEventId(this string eventId, DateTime start)
        {
            var id = eventId.Split('_');
            var d = start;
            
            if (DateTime.TryParseExact(id[id.Count()-1], "yyyyMMddTHHmmssZ", null, System.Globalization.DateTimeStyles.None, out d))
            {
                return eventId;
            }
            return eventId + "_" + start.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
        }

        /// <summary>
        /// A null input gives an empty list. "a;b" gives ["a","b"], and an empty string gives one
        /// empty entry.
        /// </summary>
        public static List<string> ConvertToList(this string item)
        {
            if (item == null) return new List<string>();
            var s = item.Split(';');
            return s.ToList();
        }



        /// <summary>
        /// The key is the MD5 hash of the UTF-8 passphrase, and decryption uses TripleDES in ECB
        /// mode with PKCS7 padding. If the input is not Base64 or will not decrypt, it is returned
        /// unchanged. Otherwise the decrypted text is passed back into this method, so stacked
        /// layers of encryption are removed one at a time until a layer fails.
        /// </summary>
        public static string DecryptString(this string message, string passphrase)
        {
            byte[] results;
            UTF8Encoding utf8 = new UTF8Encoding();

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = hashProvider.ComputeHash(utf8.GetBytes(passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider tdesAlgorithm = new TripleDESCryptoServiceProvider();
            tdesAlgorithm.Key = TDESKey;
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;

            byte[] dataToDecrypt;
            try
            {
                dataToDecrypt = System.Convert.FromBase64String(message);
            }
            catch (Exception)
            {
                // Text that is not Base64 is treated as already decrypted, and this return also
                // ends the recursion.
                return message;
            }

            try
            {
                ICryptoTransform decryptor = tdesAlgorithm.CreateDecryptor();
                results = decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
            }
            catch
            {
                return message;
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                tdesAlgorithm.Clear();
                // The cleanup runs before the recursive call, and each level of recursion creates
                // its own hash and cipher objects.
                hashProvider.Clear();
            }

            // Step 6. Decrypt the UTF8 result again until it no longer decrypts
            return utf8.GetString(results).DecryptString(passphrase);

        }
    }
}

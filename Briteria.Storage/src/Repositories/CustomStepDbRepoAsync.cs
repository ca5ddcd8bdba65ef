/*
 * Keeps four on/off flags as DB_CustomStep rows with the fixed ids 1 to 4, each flag in that row's
 * CustomStepsEnabled column. Each getter reads one row by id and returns false when the row is
 * absent. InsertOrUpdateCustomStepsEnabled writes all four rows in one call, inserting a missing
 * row and updating an existing one. CheckIfLdapExist reports whether row 4 exists at all, which
 * tells "never saved" apart from "saved as false"; GetLdapStatusEnabled returns false in both
 * cases.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Storage.Entities;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public class CustomStepDbRepoAsync : DbRepoAsync<DB_CustomStep>
    {
        public CustomStepDbRepoAsync(SQLiteAsyncConnection db) : base(db)
        {
        }

        /// <summary>
        /// Reads row 1; on a database where the row was never written this returns false, not an
        /// error.
        /// </summary>
        public async Task<bool> GetCustomStepsEnabled()
        {
            bool status = false;

            var step = await AsQueryable().Where(t => t.Id == 1).FirstOrDefaultAsync();

            if (step != null)
            {
                status = step.CustomStepsEnabled;
            }

            return status;
        }

        /// <summary>
        /// Row 2 is read through the same CustomStepsEnabled column as row 1, since every flag
        /// shares that one column and only the id tells them apart.
        /// </summary>
        public async Task<bool> GetSparePartsEnabled()
        {
            bool status = false;

            var step = await AsQueryable().Where(t => t.Id == 2).FirstOrDefaultAsync();

            if (step != null)
            {
                status = step.CustomStepsEnabled;
            }

            return status;
        }

        /// <summary>
        /// Row 3, read the same way as the other flags.
        /// </summary>
        public async Task<bool> GetDeviceStatusEnabled()
        {
            bool status = false;

            var step = await AsQueryable().Where(t => t.Id == 3).FirstOrDefaultAsync();

            if (step != null)
            {
                status = step.CustomStepsEnabled;
            }

            return status;
        }

        /// <summary>
        /// Reads row 4, the same row that CheckIfLdapExist tests for presence.
        /// </summary>
        public async Task<bool> GetLdapStatusEnabled()
        {
            bool status = false;

            var step = await AsQueryable().Where(t => t.Id == 4).FirstOrDefaultAsync();

            if (step != null)
            {
                status = step.CustomStepsEnabled;
            }

            return status;
        }

        /// <summary>
        /// Looks only at whether row 4 is present; its stored flag value is ignored, so a row saved
        /// as false still yields true.
        /// </summary>
        public async Task<bool> CheckIfLdapExist()
        {
            bool status = false;

            var step = await AsQueryable().Where(t => t.Id == 4).FirstOrDefaultAsync();

            if (step == null)
            {
                status = false;
            }
            else
            {
                status = true;
            }

            return status;
        }


        /// <summary>
        /// The four parameters map in order to ids 1, 2, 3 and 4, and the same lookup-then-write
        /// step runs once for each id.
        /// </summary>
        public async Task InsertOrUpdateCustomStepsEnabled(bool customstepsenabled, bool sparepartsenabled, bool devicestatusenabled, bool ldap)
        {
            var customsteps = await AsQueryable().Where(t => t.Id == 1).FirstOrDefaultAsync();

            // A new object is built instead of changing the fetched row; the fetched row only
            // decides between Insert and Update.
            DB_CustomStep customStep = new DB_CustomStep
            {
                Id = 1,
                CustomStepsEnabled = customstepsenabled,
            };

            if (customsteps == null)
            {
                await Insert(customStep, false);
            }
            else
            {
                await Update(customStep);
            }

            var spareparts = await AsQueryable().Where(t => t.Id == 2).FirstOrDefaultAsync();

            DB_CustomStep sparepartStep = new DB_CustomStep
            {
                Id = 2,
                CustomStepsEnabled = sparepartsenabled
            };

            if (spareparts == null)
            {
                await Insert(sparepartStep, false);
            }
            else
            {
                await Update(sparepartStep);
            }

            var devicestatus = await AsQueryable().Where(t => t.Id == 3).FirstOrDefaultAsync();

            DB_CustomStep deviceStep = new DB_CustomStep
            {
                Id = 3,
                CustomStepsEnabled = devicestatusenabled
            };

            if (devicestatus == null)
            {
                await Insert(deviceStep, false);
            }
            else
            {
                await Update(deviceStep);
            }

            // Writes row 4, after which CheckIfLdapExist returns true whatever value ldap had.
            var ldapstatus = await AsQueryable().Where(t => t.Id == 4).FirstOrDefaultAsync();

            DB_CustomStep ldapStep = new DB_CustomStep
            {
                Id = 4,
                CustomStepsEnabled = ldap
            };

            if (ldapstatus == null)
            {
                await Insert(ldapStep, false);
            }
            else
            {
                await Update(ldapStep);
            }

        }
    }
}

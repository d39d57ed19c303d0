/*
 * Moves nurse visits between the local database and a cloud service. FindPlannedInInterval loads
 * planned visits in a date range. SendToCloud turns each one into a NurseVisit that holds client
 * details, the previous visit's SVVisit form as JSON, and a JSON array of context documents, then
 * sends the whole batch in one call. DownloadCompleted fetches completed visits and matches each
 * to a local visit by date and Medicaid number. It then replaces that day's SVVisit form inside a
 * transaction, and closes in the cloud just the visits whose transaction committed.
 */
using static CMN.DB;
using KDC.DomainModel;
using KDC.DomainModel.Cloud.Common;
using KDC.DomainModel.Cloud.PCS;
using KDC.Persistence.Facade.Cloud.Common;
using KDC.Persistence.Facade.Cloud.PCS;
using KDC.Persistence.Facade.Common;
using KDC.Persistence.Facade.Common.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SELRABEX
{
    public class RNVisitFacade
    {
		public static List<RNVisit> FindPlannedInInterval(DateTime from, DateTime to, IDbConnection conn)
		{
			string cmd = "select * from rn_visits where status = {2} and date between {0} and {1} ";

			// Both dates go through CMN.DB.Format.Value before being placed in the SQL, and the
			// status placeholder becomes the numeric value of Planned; SQL between includes both
			// end dates.
			cmd = string.Format( cmd, CMN.DB.Format.Value( from ), CMN.DB.Format.Value( to ), (uint)RNVisit.Statuses.Planned );

			List<RNVisit> list = new List<RNVisit>();

			// A failed load returns null rather than an empty list, while a successful query with
			// no rows returns an empty list.
			return Sql.LoadList( SqlMacros.QueryCommand( cmd, conn, null ), list ) ?
				list :
				null;
		}

		public static void SendToCloud(List<RNVisit> visits, IDbConnection conn, string username, Utils.IProgressForm progress = null)
		{
			var items = new List<NurseVisit>();

			if (progress != null)
			{
				progress.Title("Prepare Visits");
				// The range equals the visit count because the bar is advanced once for each
				// visit, after that visit's NurseVisit is built.
				progress.Range(0, visits.Count);
				progress.Progress(0);
			}

			int index = 0;

			foreach ( var item in visits )
			{
				var client = Client.Get( item.ClientId, false );
				var emp = Employee.Get( item.EmployeeId );

				// When no previous visit is found, PreviousVisitDate stays null and the
				// previous-form lookup below is skipped.
				RNVisit.FindPrevious( conn, item, out var previousVisit );

				var data = new NurseVisit()
				{
					VisitId = (int)item.Id,
					Medicaid = client.Medicaid,
					VisitDate = item.Date,
					PreviousVisitDate = previousVisit?.Date,
					FirstName = client.FirstName,
					LastName = client.LastName,
					MiddleName = client.MidName,
					Address = client.FullRealAddress,
					DOB = client.DOB,
					Status = (int)NurseVisitStatus.Prepared,
					EMail = emp != null && !string.IsNullOrEmpty( emp.EMail ) ? emp.EMail : null,
				};

				if (data.PreviousVisitDate != null)
				{
					// The form is looked up by the date part of the previous visit, ignoring any
					// time of day.
					var svForm = SVVisit.Find( item.ClientId, data.PreviousVisitDate.Value.Date );

					if (svForm != null)
					{
						svForm.LoadFields( conn, true );
						data.PreviousSVForm = svForm.ToJSON();
					}
				}

				// json

				var list = new List<ContextDocument>();

				// client info

				var ciDocument = new ContextDocument { Key = "clientinfo", Title = "Client Information" };

				ciDocument
					.AddRow()
					.Set("Name", client.FullName)
					.Set("Allergies", AllergyService.Get( client ));

				list.Add( ciDocument );

				// medication profiles in 1 year span

				foreach ( var item2 in client.Medications.OrderByDescending( x => x.Date ) )
				{
					// Profiles are sorted newest first, so the first one older than a year before
					// the visit ends the loop, and later ones are skipped; a visit on day D
					// therefore gets profiles dated from D minus one year through D.
					if ( item2.Date.Date < item.Date.AddYears( -1 ) )
					{
						break;
					}

					if ( item2.Date.Date > item.Date )
					{
						continue;
					}

					var mpDocument = new ContextDocument
					{
						Key = $"medprofile:{item2.Date.Date.ToString( "MM/dd/yyyy" )}",
						Title = $"Medications on {item2.Date.Date.ToString( "MM/dd/yyyy" )}",
					};

					foreach ( var item3 in item2.Lines )
					{
						mpDocument
						.AddRow()
						.Set("Name", item3.Name)
						.Set("Dose", item3.Dose)
						.Set("Route", item3.Route)
						.Set("Comment", item3.Comment);
					}

					list.Add( mpDocument );
				}

				// diagnosis in 1 year span

				foreach ( var item2 in client.Diagnosis.OrderByDescending( x => x.StartDate ) )
				{
					// Diagnoses use the same one-year window, keyed on StartDate.
					if ( item2.StartDate.Date < item.Date.AddYears( -1 ) )
					{
						break;
					}

					if ( item2.StartDate.Date > item.Date )
					{
						continue;
					}

					var dDocument = new ContextDocument
					{
						Key = $"icd:{item2.StartDate.Date.ToString( "MM/dd/yyyy" )}",
						Title = $"ICD10 on {item2.StartDate.Date.ToString( "MM/dd/yyyy" )}",
					};

					// Each ICD10 code becomes one row whose column name is its point code and
					// whose value is its name.
					foreach ( var item3 in ClientICDFacade.Codes10( item2, true ) )
						dDocument.AddRow().Set( item3.PointCode, item3.Name );

					list.Add( dDocument );
				}

				// prepare context

				data.Context = "[" + string.Join( ",", list.Select( x => x.ToJSON() ) ) + "]";

				items.Add( data );

				if (progress != null)
				{
					progress.Message(string.Format("{0} from {1}", index + 1, visits.Count));
					progress.Progress(++index);
				}
			}

			// When visits is empty, nothing is sent and the title is left unchanged.
			if ( items.Any() )
			{
				if (progress != null)
					progress.Title("Sending Visits");

				NurseVisitFacade.Instance.SendVisits(items, ApplicationService.Current.CloudConnection, username, progress);
			}
		}

		public static void DownloadCompleted(IDbConnection conn)
		{
			var closed = new List<NurseVisit>();

			var items = NurseVisitFacade.Instance.DownloadCompleted(ApplicationService.Current.CloudConnection);

			if ( items.Any() )
			{
				foreach (var item in items)
				{
					var rn = new RNVisit();
					string cmd = $"select rn.* from rn_visits rn " +
						$"inner join clients c on c.id = rn.client " +
						$"where rn.date = '{item.VisitDate.ToString( "yyyy-MM-dd" )}' and c.medicaid = '{item.Medicaid?.Replace( "'", "''" )}'";

					bool result = Sql.BaseObject<RNVisit>.LoadOne( SqlMacros.QueryCommand( cmd, conn, null ), ref rn );

					// A cloud visit with no matching local visit is not added to closed, so it is
					// not passed to Close.
					if ( !result )
					{
						continue;
					}

					var svForm = SVVisit.Find( rn.ClientId, rn.Date );
					// Deleting the old form and saving the new one share one transaction, so a
					// failed save rolls back the delete as well.
					var trn = DBUtils.BeginTransaction( conn );
					string error = "";

					if ( svForm != null )
					{
						result = svForm.Delete( conn, trn, ref error );
					}

					if ( result )
					{
						// The replacement form is dated to the date part of the local visit, and
						// its fields come from the downloaded SVForm JSON.
						svForm = new SVVisit()
						{
							ClientId = rn.ClientId,
							UserRecord = (uint)CommonUserService.Current.UserId,
							DateRecord = DTime.Now,
							Date = rn.Date.Date,
						};

						svForm.FromJSON( item.SVForm );

						result = svForm.Save( conn, trn, ref error );
					}

					if ( result )
					{
						trn.Commit();

						closed.Add( item );
					}
					else
					{
						trn.Rollback();
					}
				}

				if ( closed.Any() )
				{
					// Close runs once, with every visit whose transaction committed.
					NurseVisitFacade.Close(closed, ApplicationService.Current.CloudConnection);
				}
			}
		}
	}
}

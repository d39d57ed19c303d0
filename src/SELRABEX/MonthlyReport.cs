/*
 * Lists, for a date range (a calendar month or seven days), each client who has visits with an
 * empty Code and who belongs to a program of the chosen Medicaid provider. Each client gets a name
 * row followed by one row per visit. Refresh reloads report notes, letters and visits, groups the
 * notes in notes_ by client and day, and rebuilds the grid. A visit with a letter but no note gets
 * a new unsaved note built from the letter text. Save inserts those unsaved notes in one
 * transaction, and it runs on SAVE and when the form closes. The note editor saves or deletes in
 * its own transaction and then calls Refresh, while blocksignals keeps the handlers idle during
 * loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using KDC.Persistence.SqlExceptions;
using KDC.Persistence.SqlQueries;
using KDC.Persistence.SqlConnections;
using KDC.Persistence.Facade.Internal.Sql.Queries.Billing;

namespace SELRABEX
{
  public partial class MonthlyReport : Form
  {
    /// <summary>
    /// First and last day of the range, both inclusive. They are set once by the constructor and
    /// read by Refresh, Print and the editor.
    /// </summary>
    private DateTime date_;
    private DateTime to_;
    /// <summary>
    /// Defaults to the monthly range.
    /// </summary>
    public MonthlyReport(DateTime dt)
      : this(dt, false)
    {
    }
    /// <summary>
    /// True while the combo box or grid is being filled, so the change and edit handlers return
    /// without acting.
    /// </summary>
    private bool blocksignals = false;
    /// <summary>
    /// Notes keyed by client id, then by start date. Both entries loaded from the database (Id &gt;
    /// 0) and new in-memory notes (Id 0) are kept here until Save.
    /// </summary>
    private ReportNote.ClientDict_t notes_ = new ReportNote.ClientDict_t();
    private Sql.BaseObject<Letter>.Dict_t letters_ = new Sql.BaseObject<Letter>.Dict_t();
    private SELRABEXVisit.PersonDict_t psslist_ = new SELRABEXVisit.PersonDict_t();
    private bool weekly_ = false;
    /// <summary>
    /// Builds the provider list before any data is loaded. Index 0 has no provider value and means
    /// "all"; every other item's key is its own list position. Programs depends on this layout.
    /// </summary>
    public MonthlyReport( DateTime dt, bool weekly )
    {
      InitializeComponent();
      // Stays true until Load, so setting DataSource and SelectedIndex below does not trigger
      // Refresh too early.
      blocksignals = true;
      List<KeyItem> list = new List<KeyItem>();
      list.Add( new KeyItem( 0, "All Medical Providers" ) );
      foreach( var mp in Billing.MedicaidProvider.All ) {
        if( mp.ProviderType == KDC.DomainModel.Billing.MedicaidProviderType.Certificated ) continue;
        if( mp.ProviderType == KDC.DomainModel.Billing.MedicaidProviderType.Authorized ) continue;
        var alias = string.Format( "{0} - {1}, {2}         [{3}]", mp.Alias, mp.Name, mp.City, mp.ProviderId );
        list.Add( new KeyItem( list.Count, alias, mp ) );
      }
      cobProviders.DataSource = list;
      cobProviders.SelectedIndex = 0;
      cobProviders.DisplayMember = "Name";

      weekly_ = weekly;
      // Monthly range runs from the 1st to the last day. From any day in a 30-day month,
      // AddMonths(1) reaches the 1st of the next month, and AddDays(-1) steps back to the 30th.
      if( !weekly_ ) {
        date_ = new DateTime( dt.Year, dt.Month, 1 );
        to_ = date_.AddMonths( 1 ).AddDays( -1 );
      }
      else {
        date_ = dt;
        to_ = date_.AddDays( 6 );
      }
    }

    /// <summary>
    /// Refresh already clears blocksignals at its end, and the constructor's true value is released
    /// here as well.
    /// </summary>
    private void MonthlyReport_Load( object sender, EventArgs e )
    {
      Refresh();
      blocksignals = false;
    }

    /// <summary>
    /// Rebuilds all cached data and the grid from the database, and discards unsaved notes that
    /// were not created again from letters.
    /// </summary>
    void Refresh()
    {
      blocksignals = true;
      gvTable.Rows.Clear();
      letters_.Clear();
      psslist_.Clear();
      notes_.Clear();
      var blist = new Sql.BaseObject<ReportNote>.List_t();
      ReportNote.Load( date_, to_, 0, DBUtils.OpenConnection, blist );
      foreach( var bo in blist ) {
        if( !notes_.ContainsKey( bo.ClientId ) )
          notes_[ bo.ClientId ] = new SortedList<DateTime, ReportNote.List_t>();
        if( !notes_[ bo.ClientId ].ContainsKey( bo.Date ) )
          notes_[ bo.ClientId ][ bo.Date ] = new ReportNote.List_t();
        notes_[ bo.ClientId ][ bo.Date ].Add( bo );
      }
      Sql.BaseObject<Letter>.List_t lt = new Sql.BaseObject<Letter>.List_t();
      // Letters are loaded from one month before the range start to two months after it, so
      // letters dated outside the range can still be matched to visits.
      Letter.Load( DBUtils.OpenConnection, date_.AddMonths( -1 ), date_.AddMonths( 2 ), lt );
      foreach( var bo in lt ) letters_.Add( bo.Id, bo );
      Sql.BaseObject<SELRABEXVisit>.List_t pssl = new Sql.BaseObject<SELRABEXVisit>.List_t();
      SELRABEXVisit.LoadList( DBUtils.OpenConnection, new DTime( date_ ), new DTime( to_ ), pssl );
      foreach( var bo in pssl ) {
        // Only visits with an empty Code are kept.
        if( !String.IsNullOrEmpty( bo.Code ) ) continue;
        psslist_.Add( bo );
      }
      Sql.BaseObject<SELRABEXVisit>.Dict2_t pd = psslist_.GetDict( true );
      List<uint> ids = new List<uint>();
      var alist = Client.NameOrdered( Client.AllClients().ToArray() );
      List<uint> programIds = new List<uint>();
      foreach( uint n in Programs ) programIds.Add( n );
      // A client is listed once, in name order, if it has a kept visit and is active in a selected
      // program on at least one day of the range; break stops at the first such day.
      foreach( var c in alist ) {
        if( pd.ContainsKey( c.Id ) ) {
          for( DateTime now = date_; now <= to_; now = now.AddDays( 1 ) ) {
            if( !c.Active( now ) ) continue;
            uint prg = c.Program( now );
            if( programIds.Contains( prg ) ) {
              ids.Add( c.Id );
              break;
            }
          }
        }
      }
      // Hiding the grid and turning off auto-sizing stops the columns from being measured again
      // for every row added. Both are restored after the loop.
      gvTable.Visible = false;
      gvTable.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
      foreach( DataGridViewColumn dc in gvTable.Columns ) {
        dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
      }

      foreach( uint id in ids ) {
        Client c = Client.Get( id, false );
        if( c == null ) continue;
        // Client name row. Its Print cell is the only editable one and its cDate Tag holds the
        // client, which Print reads.
        int index = gvTable.Rows.Add();
        gvTable.Rows[ index ].Cells[ "cDate" ].Value = Client.Get( id, false ).FullName;
        gvTable.Rows[ index ].Cells[ "cPrint" ].ReadOnly = false;
        gvTable.Rows[ index ].Cells[ "cDate" ].Tag = Client.Get( id, false );
        for( DateTime now = date_; now <= to_; now = now.AddDays( 1 ) ) {
          uint prg = c.Program( now );
          if( !programIds.Contains( prg ) ) continue;
          // The client's note for this day, if any. It may start on an earlier day and only cover
          // this one, which is the yellow case below.
          ReportNote n1 = ReportNote.Get( id, now, notes_ );
          foreach( var x in psslist_.Get( id, now, true ) ) {
            index = gvTable.Rows.Add();
            gvTable.Rows[ index ].Cells[ "cPrint" ].ReadOnly = true;
            gvTable.Rows[ index ].Cells[ "cDate" ].Value = DTime.ToMMddyyyy( now, "/" );
            gvTable.Rows[ index ].Cells[ "cDate" ].Tag = c;
            gvTable.Rows[ index ].Cells[ "cLen" ].Value = x.Shift.Length + "U (" + DTime.ToTime( x.Shift.EndTime - x.Shift.StartTime ) + ")";
            gvTable.Rows[ index ].Cells[ "cStatus" ].Value = x.Status;

            if( x.Status == SELRABEXVisit.Statuses.Cancelled ) {
              // A reason of 0 or an unknown reason shows "?" in both cancel columns.
              var br = x.Reason == 0 ? null : CancelReason.Find( x.Reason );
              gvTable.Rows[ index ].Cells[ "cReasonLetter" ].Value = br == null ? "?" : br.Code;
              gvTable.Rows[ index ].Cells[ "cReasonName" ].Value = br == null ? "?" : br.Name;
            }

            if( x.Letter > 0 && letters_.ContainsKey( x.Letter ) ) {
              gvTable.Rows[ index ].Cells[ "cLetter" ].Value = letters_[ x.Letter ].GetInfo.t1;
              // With no note yet, the letter text becomes a new note with Id 0. It is stored in
              // notes_ so Save inserts it, and later visits on the same day reuse it through n1.
              if( n1 == null ) {
                n1 = new ReportNote( id, now );
                n1.set( "text", letters_[ x.Letter ].GetInfo.t1 );
                if( !notes_.ContainsKey( id ) ) notes_[ id ] = new SortedList<DateTime, ReportNote.List_t>();
                if( !notes_[ id ].ContainsKey( n1.Date ) ) notes_[ id ][ n1.Date ] = new ReportNote.List_t();
                notes_[ id ][ n1.Date ].Add( n1 );
              }
              gvTable.Rows[ index ].Cells[ "cLetterDate" ].Value = DTime.ToMMddyyyy( letters_[ x.Letter ].Date, "/" );
            }
            // A note that starts on this day shows its text and interval. A note that started
            // earlier only turns these cells yellow.
            if( n1 != null && n1.Date == now ) {
              gvTable.Rows[ index ].Cells[ "cReport" ].Value = ( n1 == null ) ? "" : n1.Text;
              gvTable.Rows[index].Cells["cReportDate"].Value = (n1 == null) ? "" : DTime.IntervalTextEx(n1.Date, n1.DateTo);
            }
            if (n1 != null && n1.Date != now)
            {
              gvTable.Rows[index].Cells["cReportDate"].Style.BackColor = Color.Yellow;
              gvTable.Rows[index].Cells["cReport"].Style.BackColor = Color.Yellow;
            }
            // The editor reads the note back from this Tag, and reads the visit from the row Tag.
            gvTable.Rows[ index ].Cells[ "cReportDate" ].Tag = n1;
            gvTable.Rows[ index ].Tag = x;
          
            Color back = Color.White, clr = Color.Black;
            x.GetDrawColors( ref back, ref clr );
            gvTable.Rows[index].DefaultCellStyle.BackColor = back;
            gvTable.Rows[index].DefaultCellStyle.ForeColor = clr;
            // AliceBlue marks a note that has not been saved yet.
            if( n1 != null && n1.Id == 0 ) {
              gvTable.Rows[ index ].Cells[ "cReportDate" ].Style.BackColor = Color.AliceBlue;
            }
          }
        }
      }
      // With the ten designer columns, indexes 9 and 6 are cLetter and cReport. These two fill the
      // spare width; the other columns size to their content.
      for( int i = 0; i < gvTable.Columns.Count; i++ ) {
        if( i == gvTable.Columns.Count - 1 || i == gvTable.Columns.Count - 4 ) {
          gvTable.Columns[ i ].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }
        else {
          gvTable.Columns[ i ].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        }
      }
      gvTable.Visible = true;
      blocksignals = false;
    }

    /// <summary>
    /// Double-clicking either letter column opens the client's letter list. Name rows carry no
    /// visit Tag and are ignored.
    /// </summary>
    private void gvTable_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      if (blocksignals || e.RowIndex < 0 || e.ColumnIndex < 0) return;
      var pv = gvTable.Rows[e.RowIndex].Tag as SELRABEXVisit;
      if (pv != null) {
        if (gvTable.Columns[e.ColumnIndex].Name.StartsWith("cLetter"))
        {
          if (pv != null && pv.ClientId != 0)
            KDC.Persistence.Facade.Cloud.Common.RemoteUserFacade.OpenLetterList((int)pv.ClientId, "PCS");
        }
      }
    }

    private void gvTable_CellEndEdit(object sender, DataGridViewCellEventArgs e)
    {
      if (blocksignals) return;
      // Only rows tagged with a visit are handled: the edited text becomes the visit's comment,
      // and the visit is marked changed when the text differs.
      string s = gvTable.Rows[ e.RowIndex ].Cells[ e.ColumnIndex ].Value as string;
      var pv = gvTable.Rows[ e.RowIndex ].Tag as SELRABEXVisit;
      if( pv != null && pv.getString( "comment" ) != s ) {
        pv.Changed = true;
        pv.set( "comment", s );
      }
    }

    /// <summary>
    /// Inserts every note with Id 0 in one transaction and stops at the first failure, which rolls
    /// back and shows the error. With nothing to save, it commits an empty transaction and returns
    /// true.
    /// </summary>
    private bool Save( bool ask )
    {
      bool succ = true;
      string err = "";
      var conn = DBUtils.OpenConnection;
      var tran = DBUtils.BeginTransaction( conn );
      ReportNote.List_t tosave = new ReportNote.List_t();
      foreach( var client in notes_.Keys ) {
        foreach( var dt in notes_[ client ].Keys ) {
          foreach( var note in notes_[ client ][ dt ] ) {
            if( note.Id == 0 ) tosave.Add( note );
          }
        }
      }
      foreach( var note in tosave ) {
        succ = note.DBSave( conn, tran, ref err );
        if( !succ ) {
          break;
        }
      }
      if( succ ) {
        tran.Commit();
      }
      else {
        tran.Rollback();
        MessageBox.Show( err );
      }
      return succ;
    }

    private void button1_Click( object sender, EventArgs e )
    {
      Save( false );
    }

    private void MonthlyReport_FormClosing( object sender, FormClosingEventArgs e )
    {
      // A failed save cancels closing, so unsaved notes are not lost.
      if( !Save( true ) ) {
          e.Cancel = true;
      } 
    }

    /// <summary>
    /// Returns provider DBIds for the current selection. Index 0 returns every listed provider,
    /// while item 0 itself has no value and is skipped. Selecting index 2 returns only item 2's
    /// DBId.
    /// </summary>
    private List<uint> Programs {
      get {
        var programIds = new List<uint>();
        int indx = cobProviders.SelectedIndex;
        for( int i = 0; i < cobProviders.Items.Count; i++ ) {
          var mp = ( cobProviders.Items[ i ] as KeyItem ).Value as Billing.MedicaidProvider;
          if( mp != null ) {
            if( indx == 0 || indx == i )
              programIds.Add( mp.DBId );
          }
        }
        return programIds;
      }
    }
    /// <summary>
    /// Collects the clients whose Print box is checked and passes notes_, unsaved notes included,
    /// to the attendance report. The preview opens only if loading succeeds.
    /// </summary>
    private void button2_Click( object sender, EventArgs e )
    {
      List<uint> ids = new List<uint>();
      foreach( DataGridViewRow dr in gvTable.Rows ) {
        bool printit = ( dr.Cells[ "cPrint" ].Value as bool? ).GetValueOrDefault();
        Client c = ( dr.Cells[ "cDate" ].Tag as Client );
        if( printit ) ids.Add( c.Id );
      }
      var ar = new global::Reports.AttendanceReport( notes_ );
      if( ar.PreloadData( DBUtils.OpenConnection, date_, Programs, ids ) )
        ar.Preview();
    }

    /// <summary>
    /// Rebuilds the grid unless loading is already under way.
    /// </summary>
    private void chkP1_CCSP_CheckedChanged(object sender, EventArgs e)
    {
      if (blocksignals) return;
      Refresh();
    }

    /// <summary>
    /// Double-clicking cReport or cReportDate on a visit row opens the note editor. Without a note,
    /// the interval starts and ends on the visit date. The client's other saved notes are passed as
    /// existing intervals.
    /// </summary>
    private void gvTable_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (blocksignals || e.RowIndex < 0 || e.ColumnIndex < 0) return;
      var pv = gvTable.Rows[e.RowIndex].Tag as SELRABEXVisit;
      if (pv != null) {
        if( gvTable.Columns[ e.ColumnIndex ].Name.StartsWith( "cReport" ) ) {
          Client c = gvTable.Rows[ e.RowIndex ].Cells[ "cDate" ].Tag as Client;
          if( c == null ) return;
          ReportNote rn = gvTable.Rows[e.RowIndex].Cells["cReportDate"].Tag as ReportNote;
          ReportNoteForm f = new ReportNoteForm();
          f.Text = rn == null ? "" : rn.Text;
          f.From = rn == null ? pv.Date : rn.Date;
          f.To = rn == null ? pv.Date : rn.DateTo;
          if( notes_.ContainsKey( c.Id ) ) {
            foreach( var d in notes_[ c.Id ].Keys ) {
              foreach( var n in notes_[ c.Id ][ d ] ) {
                if( n.Id > 0 && n != rn && ( rn == null || rn.ClientId == n.ClientId ) ) {
                  f.Intervals.Add( new DateTime[] { n.Date, n.DateTo } );
                }
              }
            }
          }
          DialogResult dr = f.ShowDialog();
          // OK saves and Abort deletes; any other result changes nothing.
          if( dr == DialogResult.OK || dr == DialogResult.Abort ) {
            bool success = true;
            var conn = DBUtils.OpenConnection;
            var tran = DBUtils.BeginTransaction( conn );
            string err = "";
            if( dr == DialogResult.OK ) {
              if( rn == null ) {
                // A new note starts on the visit date. Its text and both dates are then
                // overwritten from the dialog.
                rn = new ReportNote( c.Id, pv.Date );
              }
              rn.set( "text", f.Text );
              rn.set( "date", f.From );
              rn.set( "dateto", f.To );
              // Before the edited note is saved, every other note of this client whose start or
              // end date falls inside the new From..To range, or that encloses it, is deleted, so
              // the saved interval replaces the ones it overlaps. The exclusion on rn.Id leaves a
              // note that already exists out of the delete; a new note has Id 0 and is only
              // inserted after the delete runs.
              string sql = "delete from report_notes where id <> {3} and client = {0} and (date>= {1} and date<={2} or dateto>={1} and dateto <={2} or date<{1} and dateto>{2})";
              sql = string.Format( sql, c.Id, SqlMacros.SqlValue( f.From ), SqlMacros.SqlValue( f.To ), rn.Id );
              Sql.DeleteRows( SqlMacros.QueryCommand( sql, conn, tran ), ref err );
              success = rn.DBSave( conn, tran, ref err );
            }
            else if( dr == DialogResult.Abort ) {
              // A note with Id 0 is not in the database, so nothing is deleted and the transaction
              // commits empty.
              if( rn != null && rn.Id != 0 ) {
                success = rn.DBDelete( conn, tran, ref err );
              }
            }
            if( success ) {
              tran.Commit();
              // Reloads the grid so it shows the database state after the change.
              Refresh();
            }
            else {
              tran.Rollback();
              MessageBox.Show( err );
            }
          }
        }
      }
    }

    /// <summary>
    /// A new provider selection changes Programs, so the grid is rebuilt.
    /// </summary>
    private void cobProviders_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (blocksignals) return;
      Refresh();
    }

    private void button3_Click(object sender, EventArgs e)
    {
      // Reloads everything; unsaved notes not created again from letters are dropped.
      Refresh();
    }
  }
}

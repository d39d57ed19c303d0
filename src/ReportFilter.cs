/*
 * Binds a report's filter settings to the form controls that hold them. Each setter stores a
 * control and, for clients, programs and time, records which kind of filter applies. The getters
 * later read current values from the stored controls and give null, 0, empty text or an empty list
 * when no control was set. So setters must run before values are read, and the last program or
 * time setter called decides the recorded kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using static Sql;
using DataModel;
using Common;
using Billing;
using KDC.DomainModel;

public class ReportFilter
{
    public ReportFilter()
    {
    }

    #region [-- database --]

    private TextBox teDatabase = null;

    public void SetDatabaseDepend(TextBox te)
    {
        teDatabase = te;
    }

    public string GetDatabaseDepend
    {
        // Null, not empty text, when no text box was set.
        get { return teDatabase == null ? null : teDatabase.Text; }
    }

    #endregion
    #region [-- program --]

    public enum ProgramDepend { None, Single, Several};
    ProgramDepend programDepend_ = ProgramDepend.None;

    public ProgramDepend GetProgramDepend
    {
        get { return programDepend_; }
    }
    #endregion
    #region [-- client --]
    public enum ClientDepend { None, Selected};
    private ClientDepend clientsFilter = ClientDepend.None;

    public ClientDepend GetClientDepend
    {
        get { return clientsFilter; }
    }

    ListBox clients_ = null;

    public void SetClientDepend(ListBox clients)
    {
        clients_ = clients;
        // Binding the list is what switches the client filter from None to Selected.
        clientsFilter = ClientDepend.Selected;
    }

    /// <summary>
    /// Copies each non-null item of the bound list box into a new list; empty when none is bound.
    /// </summary>
    public BaseObject<Client>.List_t SelectedClients
    {
        get
        {
            BaseObject<Client>.List_t clients = new BaseObject<Client>.List_t();
            if (clients_ != null)
            {
                foreach (Client cl in clients_.Items)
                {
                    if (cl == null) continue;
                    clients.Add(cl);
                }
            }

            return clients;
        }
    }
    #endregion
    #region [-- location --]
    ComboBox locations_ = null;

    public void SetLocationDepend(ComboBox loc)
    {
        locations_ = loc;
    }

    public bool LocationDepend
    {
        get { return (locations_ != null); }
    }

    /// <summary>
    /// 0 when no combo box is bound; otherwise the id of the selected dictionary item.
    /// </summary>
    public uint Location
    {
        get { return locations_ == null ? 0 : (locations_.SelectedItem as DictItem).Id; }
    }

    public string LocationText
    {
        get { return locations_ == null ? "" : (locations_.SelectedItem as DictItem).Name; }
    }
    #endregion
    #region [-- doctor --]
    ComboBox doctors_ = null;

    public void SetDoctorDepend(ComboBox doctors)
    {
        doctors_ = doctors;
    }

    public bool DoctorDepend
    {
        get { return (doctors_ != null); }
    }

    public uint Doctor
    {
        // Same rule as Location: 0 without a bound combo box.
        get { return doctors_ == null ? 0 : (doctors_.SelectedItem as DictItem).Id; }
    }

    public string DoctorText
    {
        get { return doctors_ == null ? "" : (doctors_.SelectedItem as DictItem).Name; }
    }
    #endregion
    #region [-- program --]
    /// <summary>
    /// The check-box overload of SetProgramsDepend fills these and marks the filter Several.
    /// </summary>
    CheckBox ProgramSeveral_CCSP = null, ProgramSeveral_SOURCE1 = null,
        ProgramSeveral_SOURCE2 = null, ProgramSeveral_SOURCE3 = null, ProgramSeveral_SOURCE4 = null;
    ComboBox ProgramSingle_combo = null;

    public void SetProgramsDepend(CheckBox ccsp, CheckBox source1, CheckBox source2, CheckBox source3, CheckBox source4)
    {
        ProgramSeveral_CCSP = ccsp;
        ProgramSeveral_SOURCE1 = source1;
        ProgramSeveral_SOURCE2 = source2;
        ProgramSeveral_SOURCE3 = source3;
        ProgramSeveral_SOURCE4 = source4;
        programDepend_ = ProgramDepend.Several;
    }

    /// <summary>
    /// Shares the Several mode with the check-box overload but fills SeveralPrograms_, which the
    /// SeveralPrograms getter reads.
    /// </summary>
    public void SetProgramsDepend(CheckedListBox programs)
    {
        SeveralPrograms_ = programs;
        programDepend_ = ProgramDepend.Several;
    }

    public void SetProgramsDepend(ComboBox program)
    {
        ProgramSingle_combo = program;
        programDepend_ = ProgramDepend.Single;
    }

    #endregion

    #region [-- interval --]
    /// <summary>
    /// Day, Month and the interval each read their own pickers; DateFrom and DateTo serve Interval.
    /// </summary>
    public enum TimeDepend { None, Day, Month, Interval };
    TimeDepend timeDepend_ = TimeDepend.None;

    public TimeDepend GetTimeDepend
    {
        get { return timeDepend_; }
    }

    DateTimePicker TimeDay = null, TimeMonth = null, TimeIntervalFrom = null, TimeIntervalTo = null;

    /// <summary>
    /// Only Day and Month are taken; any other kind leaves the pickers and the recorded kind
    /// unchanged, and Interval needs the two-picker overload.
    /// </summary>
    public void SetTimeDepend(TimeDepend td, DateTimePicker dtp)
    {
        switch (td)
        {
            case TimeDepend.Day:
                TimeDay = dtp;
                timeDepend_ = td;
                break;
            case TimeDepend.Month:
                TimeMonth = dtp;
                timeDepend_ = td;
                break;
        }
    }

    public void SetTimeDepend(DateTimePicker from, DateTimePicker to)
    {
        TimeIntervalFrom = from; TimeIntervalTo = to;
        timeDepend_ = TimeDepend.Interval;
    }

    public DTime Day
    {
        // Time of day is dropped, so the value is midnight of the chosen date.
        get { return TimeDay == null ? null : new DTime(TimeDay.Value.Date); }
    }

    public DTime Month
    {
        get
        {
            if (TimeMonth == null) return null;

            System.DateTime firstd = TimeMonth.Value.Date;
            // Moves back to the first of the month: for the 17th, AddDays(1 - 17) subtracts 16
            // days.
            firstd = firstd.AddDays(1 - firstd.Day);
            return new DTime(firstd);
        }
    }

    public DTime DateFrom
    {
        get
        {
            return TimeIntervalFrom == null ? null : new DTime(TimeIntervalFrom.Value.Date);
        }
    }

    public DTime DateTo
    {
        get
        {
            return TimeIntervalTo == null ? null : new DTime(TimeIntervalTo.Value.Date);
        }
    }
    #endregion

    CheckedListBox SeveralPrograms_ = null;

    /// <summary>
    /// The programs checked in the list handed to SetProgramsDepend; empty without one.
    /// </summary>
    public List<uint> SeveralPrograms
    {
        get
        {
            List<uint> ids = new List<uint>();
            if (SeveralPrograms_ != null)
            {
                foreach (MedicaidProvider program in SeveralPrograms_.CheckedItems)
                {
                    ids.Add(program.DBId);
                }
            }
            return ids;
        }
    }

    public int SingleProgram
    {
        get
        {
            // 0 when no combo box is bound; otherwise the selected provider's DBId cast to int.
            if (ProgramSingle_combo == null) return 0;
            return (int)((ProgramSingle_combo.SelectedItem as MedicaidProvider).DBId);
        }
    }
}

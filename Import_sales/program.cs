/*
 * Imports sales opportunities from a CSV file or from the first sheet of an Excel workbook into
 * SQL Server. Main reads the connection string from the application config and the dealer id and
 * file location from an INI file, then send_data picks a reader by file extension. Each data row
 * carries a total dollar amount and an opportunity count. The amount is split evenly and
 * UpdateData runs one stored-procedure call per opportunity, each with its own time slot. Excel is
 * driven through COM interop, and the sheet, workbook and application objects are released and a
 * collection is forced once reading ends.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data.SqlClient;
using System.Windows;
namespace Import_sales
{
    class Program
    {
        /// <summary>
        /// Releases one COM wrapper, swallows any failure, and forces a garbage collection in every
        /// case.
        /// </summary>
        private void releaseObject(object obj)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
            }
            finally
            {
                GC.Collect();
            }

        }
        
        
        /// <summary>
        /// Runs the same row-to-opportunity import as the Excel branch of send_data, but with no
        /// try/finally around the row loop. It also parses the date text with the current culture
        /// instead of the invariant one.
        /// </summary>
        private void getexcel1(string path, String dealer, String connect)
        {

            Excel.Application oXL;
            Excel.Workbook oWB;
            Excel.Worksheet oSheet;
            Excel.Range oRange;
            
            int j=0;
                oXL = new Excel.Application();
                // Opens the workbook read-only; only its first worksheet is read.
                oWB = oXL.Workbooks.Open(path, 0, true, 5, "", "",
                                            true, Excel.XlPlatform.xlWindows, "\t", false, false,
                                            0, true, 1, 0);
                oSheet = (Excel.Worksheet)oWB.Worksheets.get_Item(1);
                // Cells on UsedRange are indexed from the range's own top-left cell, so row 1 is
                // the first used row, which is taken as the header.
                oRange = oSheet.UsedRange;
                

                //Get salesperson information
                string[] sales;
                foreach (string[] value in new String[][] { new String[] { dealer, Convert.ToString((oRange.Cells[1, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 2] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 3] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 4] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 5] as Excel.Range).Value2) } }) ;
                
                //Get salesperson data and import
                for (j = 2; j <= oRange.Rows.Count; j++)
                {
                    //check emp_id is not empty
                    if (Convert.ToString((oRange.Cells[j, 1] as Excel.Range).Value2) != "")
                    {
                        // Column 1 becomes the showroom id and column 2 the employee id passed to
                        // UpdateData; column 3 is the date, column 4 the dollar total and column 5
                        // the opportunity count.
                        sales = new String[7] { dealer, Convert.ToString((oRange.Cells[j, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[j, 2] as Excel.Range).Value2),
                    oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2,"MM/DD/YY"),oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2,"MM/DD/YY")
                    ,Convert.ToString((oRange.Cells[j,4] as Excel.Range).Value2),Convert.ToString((oRange.Cells[j, 5] as Excel.Range).Value2)};
                        double volume = 0;
                        double dollar_volume = Convert.ToDouble((oRange.Cells[j, 4] as Excel.Range).Value2);
                        Int16 opps = Convert.ToInt16((oRange.Cells[j, 5] as Excel.Range).Value2);
                        // The date is rendered through Excel's TEXT with a date-only format, so
                        // any time of day is lost and the first slot starts at midnight.
                        DateTime opp_start = Convert.ToDateTime(oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY"));
                        DateTime opp_end = opp_start.AddMinutes(5);
                        // A count of zero leaves volume at 0, and the loop below never runs, so
                        // nothing is written for that row.
                        if (opps != 0)
                        {
                            volume = dollar_volume / opps;
                        }

                        int i = 1;



                        // Example: 900 over 3 opportunities gives 300 each, in slots 00:00–00:05,
                        // 00:10–00:15 and 00:20–00:25, with customer ids 1, 2 and 3.
                        while (i <= opps)
                        {

                            sales[5] = volume.ToString();
                            sales[6] = i.ToString();

                            //do  the storedproc thing.
                            UpdateData(connect, sales[0], sales[1], sales[2], opp_start.ToString(), opp_end.ToString(), sales[5], sales[6]);



                            // Each next slot starts 5 minutes after the previous one ends, leaving
                            // a 5-minute gap.
                            opp_start = opp_end.AddMinutes(5);
                            opp_end = opp_start.AddMinutes(5);

                            i++;
                        }
                    }

                }

            //clean up stuffs
            oWB.Close(true, null, null);
            // Excel must quit before its COM objects are released, or the process can stay
            // running.
            oXL.Quit();
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oWB);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(oXL);
            }
            catch (Exception)
            {

            }
            finally
            {
                GC.Collect();
            }


            }
        
        /// <summary>
        /// Writes one opportunity by calling the stored procedure Update_Opp_Auto on a new
        /// connection per call. Every argument is already text, and the method always returns an
        /// empty string.
        /// </summary>
        public static string UpdateData(string connect , string dealerid, string showroomid, string emp_id, string opp_start, string opp_end, string dollar_volume, string custid)
    {
        


        SqlConnection conn2 = new SqlConnection(connect);
        SqlCommand cmd = new SqlCommand("Update_Opp_Auto", conn2);
        cmd.CommandType = CommandType.StoredProcedure;

        // All seven parameters are VarChar, so the server receives the amount, dates and ids as
        // strings and does any conversion itself.
        cmd.Parameters.Add("@dealer_id", SqlDbType.VarChar).Value = dealerid;
        cmd.Parameters.Add("@showroom_id", SqlDbType.VarChar).Value = showroomid;

        cmd.Parameters.Add("@emp_id", SqlDbType.VarChar).Value = emp_id;
        // The date strings come from DateTime.ToString, so their layout follows the current
        // culture of the machine running the import.
        cmd.Parameters.Add("@opp_start_datetime", SqlDbType.VarChar).Value = opp_start;
        cmd.Parameters.Add("@opp_end_datetime", SqlDbType.VarChar).Value = opp_end;
        cmd.Parameters.Add("@sale_amt", SqlDbType.VarChar).Value = dollar_volume;
        cmd.Parameters.Add("@cust_id", SqlDbType.VarChar).Value = custid;
        // Open sits outside the try block, so a failed open throws before any close is attempted.
        conn2.Open();
        try
        {
        cmd.ExecuteNonQuery();
        }
        finally
        {
        conn2.Close();
        }

       

        return "";

    }
    
    /// <summary>
    /// Chooses a reader by the exact, case-sensitive extension: ".csv", ".xls" or ".xlsx". Any
    /// other extension, including an empty path, imports nothing, and the method returns an empty
    /// string either way.
    /// </summary>
    public static string send_data(String path, String Dealer_id, String connect)
    {


        //Check to see file is .csv or .xls/.xlsx

        if (Path.GetExtension(path) == ".csv")
        {
            // Any parse or database error stops reading the rest of the file. Opportunities
            // already written stay in the database; the error is printed and the exit code is 1.
            try
            {
                /// File read-through

                using (StreamReader sr = new StreamReader(path))
                {

                    // Starting at 1 makes the header line advance rowCount by exactly one.
                    int show_opps = 1;
                    int rowCount = 0;
                    String line;
                    // Read lines from the file until the end of 
                    // the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {

                        // The first line is treated as a header and skipped.
                        if (rowCount != 0)
                        {

                            // Fields are taken by position after a plain comma split: showroom,
                            // employee, date, dollar total and opportunity count.
                            String[] values = line.Split(new Char[] { ',' });

                            DateTime opp_start = Convert.ToDateTime(values[2]); //datetime of sales
                            DateTime opp_end = opp_start.AddMinutes(10);
                            double value = Convert.ToDouble(values[3]); //dollar volume
                            // The count must fit in Int16. A zero count makes the loop below run
                            // no times.
                            show_opps = Convert.ToInt16(values[4]);
                            double volume = value / show_opps;

                            String emp_id = values[1].Replace("\"", "");

                            //for each loop = show_opps
                            for (int i = 1; i <= show_opps; i++)
                            {

                                // The customer id continues across rows. Example: the header
                                // brings rowCount to 1, a row with 3 opportunities uses ids 2, 3
                                // and 4, and a following row with 2 uses 5 and 6.
                                UpdateData(connect, Dealer_id, values[0], emp_id, opp_start.ToString(), opp_end.ToString(), volume.ToString(), (i + rowCount).ToString());

                                opp_start = opp_start.AddMinutes(10);
                                opp_end = opp_end.AddMinutes(10);

                            }

                        }

                        // Adding the row's count, not 1, keeps the customer ids consecutive
                        // between rows.
                        rowCount = rowCount + show_opps;


                    }
                }


            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }



        }


        //excel reader
        if (Path.GetExtension(path) == ".xls" || Path.GetExtension(path) == ".xlsx")
        {

            // The Excel path works like getexcel1, but the close, quit and release steps sit in a
            // finally block.
            int i = 0;
            Excel.Application oXL;
            Excel.Workbook oWB;
            Excel.Worksheet oSheet;
            Excel.Range oRange;
            int j;
            //Open work-file
           
                oXL = new Excel.Application();
                oWB = oXL.Workbooks.Open(path, 0, true, 5, "", "",
                                            true, Excel.XlPlatform.xlWindows, "\t", false, false,
                                            0, true, 1, 0);
                oSheet = (Excel.Worksheet)oWB.Worksheets.get_Item(1);
                oRange = oSheet.UsedRange;

            try
            {
                //Get salesperson information
                String[] sales;
                foreach (string[] value in new String[][] { new String[] { Dealer_id, Convert.ToString((oRange.Cells[1, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 2] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 3] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 4] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[1, 5] as Excel.Range).Value2) } }) ;

                //Get salesperson data and import
                for (j = 2; j <= oRange.Rows.Count; j++)
                {
                    //check emp_id is not empty
                    if (Convert.ToString((oRange.Cells[j,1] as Excel.Range).Value2) != "")
                    {
                        sales = new String[7] { Dealer_id, Convert.ToString((oRange.Cells[j, 1] as Excel.Range).Value2), Convert.ToString((oRange.Cells[j, 2] as Excel.Range).Value2),
                    oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2,"MM/DD/YY"),oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2,"MM/DD/YY")
                    ,Convert.ToString((oRange.Cells[j,4] as Excel.Range).Value2),Convert.ToString((oRange.Cells[j, 5] as Excel.Range).Value2)};
                        double volume = 0;
                        double dollar_volume = Convert.ToDouble((oRange.Cells[j,4] as Excel.Range).Value2);
                        Int16 opps = Convert.ToInt16((oRange.Cells[j,5] as Excel.Range).Value2);
                        // The invariant culture reads the month-first text the same way on any
                        // machine.
                        DateTime opp_start = Convert.ToDateTime(oXL.WorksheetFunction.Text((oRange.Cells[j, 3] as Excel.Range).Value2, "MM/DD/YY"), System.Globalization.CultureInfo.InvariantCulture);
                        DateTime opp_end = opp_start.AddMinutes(5);
                        if (opps != 0)
                        {
                            volume = dollar_volume / opps;
                        }
                        // Unlike the CSV branch, customer ids restart at 1 for every row. Example:
                        // 2 opportunities give ids 1 and 2, each in a 5-minute slot with a
                        // 5-minute gap between them.
                        for (i = 1; i <= opps; i++)
                        {
                            sales[5] = volume.ToString();
                            sales[6] = i.ToString();


                            UpdateData(connect, sales[0], sales[1], sales[2], opp_start.ToString(), opp_end.ToString(), sales[5], sales[6]);


                            opp_start = opp_end.AddMinutes(5);
                            opp_end = opp_start.AddMinutes(5);


                        }

                    }

                }
            }
            finally
            {
                //clean up stuffs
                oWB.Close(true, null, null);
                oXL.Quit();

                // Unlike the CSV branch, this branch has no handler around the row loop, so an
                // error there leaves send_data once the workbook is closed and Excel quit.
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oWB);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oXL);
                }
                catch (Exception e)
                {

                }
                finally
                {
                    GC.Collect();
                }
            }

        }


        return "";





    }
        static void Main(string[] args)
        {
            // If the config has no "connect" entry, the indexer returns null and this line throws
            // before the INI file is read.
            String connect = System.Configuration.ConfigurationManager.ConnectionStrings["connect"].ConnectionString;

            // Settings are read from a fixed INI path. A missing file or key yields empty strings.
            IniFile myconfig = new IniFile(@"C:\Program Files\importRallato\config.ini");

            

            
            String path="";//Something like, App Config Value: "*.xls"
            String Dealer_id;
            

            
           
        // Key Name in section Info gives the dealer id sent with every opportunity, and key LOC
        // gives the file to import.
        Dealer_id = myconfig.IniReadValue("Info", "Name");
        path = myconfig.IniReadValue("Info", "LOC");

        // The returned string is ignored. Only the CSV error handler sets a non-zero exit code.
        send_data(path, Dealer_id, connect);    
                

            
            
        }
            

      
    }

}

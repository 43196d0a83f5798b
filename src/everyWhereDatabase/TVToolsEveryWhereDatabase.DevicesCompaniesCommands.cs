/*
 * Registers and looks up player devices and companies through OleDb, handing each call to its CE
 * or SQL counterpart when typeDB is 1 or 2. chargeOptions has to succeed first: it loads the
 * mainOptions row into bufSX and bufVX and sets the ok field to 1, and every other OleDb path
 * returns at once without querying while ok is not 1. findAndroid and findDevice look a device up
 * by name and type, insert it when it is absent and under the device limit taken from var1 of
 * extraitMatru, and raise mustSetIP when the stored S4/S5 entries read through getArgument differ
 * from the caller's values. findPlayerPC and updatePlayerPC read and edit one Computers row by
 * counterID, getCompaniesListEVW builds a company subtree with getCompaniesList1, and
 * sendCommandDatabase runs numbered administration commands. Each database method opens its own
 * connection, closes it in finally and reports failures through errorT.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using TVToolsService;
using System.Data;
using System.Data.OleDb;

using System.Data.SqlServerCe; //for SQLCE
using System.Collections.Generic;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {

        //searches for a Android tv in the table of computers. If not found, we add it. Return the ID of the device

        public string findAndroid(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            // Returns, as a string, the counterID of the type-2 Computers row whose PCName equals
            // name. It returns "0" when ok is not 1, when the device is refused, or when the
            // lookup fails, and errorT then carries the reason. typeDB 1 and 2 hand the whole call
            // to findAndroidCE and findAndroidSQL, and any other value falls through to the OleDb
            // code below. mustSetIP is only ever set to true here and never cleared, so the caller
            // decides its starting value.
            if (typeDB == 1)//SQLCE
            {
                return findAndroidCE(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT);

            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return findAndroidSQL(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT);
            }//SQL usual

            // myID stays 0 unless a row is found or inserted, so 0 is the value the caller sees
            // for every refusal or failure.
            int myID = 0;

            // The device type is fixed at 2 here, whereas findDevice takes it as a parameter.
            int myType = 2;
            OleDbConnection myConnection = null;

            // An empty machineCode becomes the placeholder value, which the uniqueness check below
            // treats as compatible with any stored code.
            if (machineCode == "")
            {
                machineCode = "Android";
            }
            if (ok != 1)
            {
                return myID.ToString();
            }


            //We read the key (in bufSX[2]) with its variables
            string var0 = "";
            string var1 = "";
            string var2 = "";
            string var3 = "";
            string var4 = "";
            string var5 = "";
            string var6 = "";
            // This default limit is replaced by var1 only when searchKey returns something other
            // than "0" and extraitMatru reports success.
            int maximumDevices = 2;

            string key = searchKey(myCompanyID, ref errorT);
            if (key != "0")
            {
                bool ok = extraitMatru(key, ref var0, ref var1, ref var2, ref var3, ref var4, ref var5, ref var6, ref errorT);
                if (ok == true)
                {
                    try
                    {
                        // If myIntParse throws, the empty catch keeps the current limit, which is
                        // the default of 2.
                        maximumDevices = myIntParse(var1);
                    }
                    catch
                    {
                    }
                }
            }

            // Floor on the limit: a var1 that parses to 0 or 1 still allows 2 devices, while 5
            // allows 5.
            if (maximumDevices < 2) maximumDevices = 2;


            //########## NOW WE CONNECT the database

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    //we query the database first to check if the device name (PC name) 
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + myType + "));";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    selectCommand.Connection = myConnection;


                    string macaddr = "";
                    string S4 = "";
                    string S5 = "";

                    // Only the first matching row is read, so if several rows share the name and
                    // type, the others are ignored.
                    OleDbDataReader myReader = selectCommand.ExecuteReader();

                    /// the device is already in the database:
                    if (myReader.Read()) // read the data
                    {
                        try
                        {
                            myID = myIntParse(myReader["counterID"].ToString());
                            macaddr = myReader["machineCode"].ToString();
                            S4 = myReader["S4"].ToString();
                            S5 = myReader["S5"].ToString();
                            myReader.Close();
                        }
                        catch (Exception e)
                        {
                            errorT = "findAndroid: error in Parse " + e.Message;
                        }
                        // Refuses a device whose name is already taken by a different machineCode
                        // unless either side is the placeholder value. Example: a stored "A1"
                        // against an incoming "B2" sets myID to 0, while an incoming placeholder
                        // or a stored placeholder lets the row through.
                        if ((machineCode != "Android") && (machineCode != macaddr) && (macaddr != "Android"))
                        {
                            errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                            myID = 0;
                        }


                        // we check whether the ipd is the same
                        string ip0 = "";
                        // S4 is read as an entry list, and entry 4 is compared with ipC. Any
                        // difference, or an empty S4 together with a non-empty ipC, raises
                        // mustSetIP. An empty ipC never raises it through this check.
                        if ((S4 != null) && (S4 != ""))
                        {
                            ip0 = getArgument(S4, 4);
                            if ((ipC != "") && (ip0 != ipC))
                                mustSetIP = true;
                        }
                        else if (ipC != "")
                        {
                            mustSetIP = true;
                        }

                        // we check whether the MAC is the same
                        string mac0 = getArgument(S5, 1);
                        if (mac != mac0) mustSetIP = true;

                    }
                    else//It is not in the database !!
                    {
                        // The reader has to be closed before the count and insert commands run on
                        // this same connection.
                        myReader.Close();

                        // we check wether we have too many android devices

                        int amount = 0;

                        // The count covers types 2, 4 and 5 across all companies, with no company
                        // filter, yet it is compared with the limit read for the caller's company.
                        myQuery = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5)) ;";
                        try
                        {
                            selectCommand = new OleDbCommand(myQuery);
                            selectCommand.Connection = myConnection;
                            amount = (int)selectCommand.ExecuteScalar();
                        }
                        catch (Exception e)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + e.Message;
                        }
                        // Example: with a limit of 2 and 2 rows counted, the device is refused and
                        // myID stays 0; with 1 row counted, it is inserted.
                        if (amount >= maximumDevices)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + amount + "/" + maximumDevices + ") var=" + var1 + " var2=" + var2 + " var3=" + var3;
                        }
                        else
                        {
                            // A newly inserted row gets no S4 or S5 values from this INSERT, so
                            // mustSetIP is raised for it.
                            mustSetIP = true;
                            // we add it to the database
                            myQuery = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + myType + "','" + myCompanyID + "');";
                            selectCommand = new OleDbCommand(myQuery);
                            selectCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = (name);
                            selectCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = (machineCode);
                            try
                            {
                                selectCommand.Connection = myConnection;
                                selectCommand.ExecuteNonQuery(); // we do the insert

                                // we read the ID

                                string myQuery2 = "Select @@Identity"; // last identity
                                selectCommand.CommandText = myQuery2;
                                myID = (int)selectCommand.ExecuteScalar();
                                selectCommand.Dispose();
                            }
                            catch (Exception e)
                            {
                                // A failure in the insert or in the identity read leaves myID at 0
                                // and sets this message.
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                errorT = "findAndroid " + e.Message; //an error
            }
            finally
            {

                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return myID.ToString();
        }




        /// <summary>
        /// Returns the value of entry num from a string of entries written as label,value and
        /// separated by '¤', where each label is an integer. Labels must ascend, because the scan
        /// stops with "" as soon as it meets a label above num. Example: for "1,ab¤3,xy" with num
        /// 3, entry 1 is skipped, label 3 matches, and "xy" is returned because no '¤' follows; num
        /// 2 returns "" on meeting label 3. A null or empty source, a missing entry, or a
        /// non-integer label (whose Int32.Parse exception the catch swallows) all give "".
        /// </summary>
        public string getArgument(string source, int num)
        {
            // index marks the '¤' before the current entry and starts at -1, so the first label
            // starts at 0. index2 marks the comma that ends the label.
            int index = -1, index2 = -1, num2 = -1;

            try
            {
                if ((source == null) || (source == ""))
                    return "";
                while (true)
                {
                    index2 = source.IndexOf(',', index + 1);
                    if (index2 == -1) return "";
                    string num1 = source.Substring(index + 1, index2 - index - 1);
                    num2 = Int32.Parse(num1);
                    if (num2 > num)
                        return "";
                    if (num2 == num)
                    {
                        // A matched value runs up to the next '¤', or to the end of the string
                        // when none follows.
                        index = source.IndexOf('¤', index2 + 1);
                        if (index == -1)
                            return source.Substring(index2 + 1);
                        else
                            return source.Substring(index2 + 1, index - index2 - 1);
                    }
                    // Jumps to the start of the next entry. With no further '¤', there is no next
                    // entry and the label was not found.
                    index = source.IndexOf('¤', index2 + 1);
                    if (index == -1)
                        return "";
                }
            }
            catch { }
            return "";
        }


        //searches for a Android tv in the table of computers. If not found, we add it. Return the ID of the device
        public string findDevice(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC, ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
        {

            // Generalises findAndroid to any device type. Besides returning the counterID or "0",
            // it reads Level into level and reconciles scheduleLevel with column S1. A null
            // scheduleLevel is turned into "" before dispatch, so the CE and SQL variants also
            // receive a non-null value.
            if (scheduleLevel == null) scheduleLevel = "";

            if (typeDB == 1)//SQLCE
            {
                return findDeviceCE(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level, vars0, vars1, vars2, ref errorT);
            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return findDeviceSQL(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level, vars0, vars1, vars2, ref errorT);
            }//SQL usual

            int myID = 0;
            OleDbConnection myConnection = null;

            // Types 2, 4 and 5 each get their own placeholder. Any other type keeps an empty
            // machineCode, which is then compared literally against the stored code.
            if (machineCode == "")
            {
                if (type == 2) machineCode = "Android";
                else if (type == 4) machineCode = "Samsung";
                else if (type == 5) machineCode = "HTML5";
            }

            if (ok != 1)
            {
                return myID.ToString();
            }

            //We read the key (in bufSX[2]) with its variables
            string var0 = "";
            string var1 = "";
            string var2 = "";
            string var3 = "";
            string var4 = "";
            string var5 = "";
            string var6 = "";
            int maximumDevices = 2;

            string key = searchKey(myCompanyID, ref errorT);
            if (key != "0")
            {

                bool ok = extraitMatru(key, ref var0, ref var1, ref var2, ref var3, ref var4, ref var5, ref var6, ref errorT);
                if (ok == true)
                {
                    try
                    {
                        maximumDevices = myIntParse(var1);
                    }
                    catch
                    {
                    }
                }
            }

            if (maximumDevices < 2) maximumDevices = 2;



            //########## NOW WE CONNECT the database

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    //we query the database first to check if the device name (PC name) 
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type + "));";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    selectCommand.Connection = myConnection;

                    string macaddr = "";
                    string lastScheduleName = "";
                    string S5 = "";
                    string S4 = "";

                    OleDbDataReader myReader = selectCommand.ExecuteReader();

                    /// the device is already in the database:
                    if (myReader.Read()) // read the data
                    {

                        try
                        {
                            myID = myIntParse(myReader["counterID"].ToString());
                            macaddr = myReader["machineCode"].ToString();
                            // S1, S4 and S5 are each read in their own try, so an unreadable
                            // column leaves that value at "" instead of abandoning the whole row.
                            try
                            {
                                lastScheduleName = myReader["S1"].ToString();
                            }
                            catch { }
                            try
                            {
                                S4 = myReader["S4"].ToString();
                                if (S4 == null) S4 = "";
                            }
                            catch { }
                            string slevel = myReader["Level"].ToString();
                            try
                            {
                                // If Level does not parse, the caller's level is kept unchanged.
                                level = int.Parse(slevel);
                            }
                            catch { }
                            try
                            {
                                S5 = myReader["S5"].ToString();
                                if (S5 == null) S5 = "";
                            }
                            catch { }

                            // On this successful path the reader is closed before any UPDATE below
                            // uses the connection.
                            myReader.Close();
                        }
                        catch (Exception e)
                        {
                            errorT = "findDevice: error in Parse " + e.Message;
                        }

                        // Accepts the row when the codes are equal or when either side is one of
                        // the three placeholders; otherwise it refuses with myID 0. Example: a
                        // stored placeholder accepts any incoming code.
                        if ((machineCode != "Samsung") && (machineCode != "HTML5") && (machineCode != "Android") && (machineCode != macaddr) && (macaddr != "Android") && (macaddr != "HTML5") && (macaddr != "Samsung"))
                        {
                            errorT = "findDevice error: same device name, but not the same uniqueID in database. Cannot connect.";
                            myID = 0;
                        }
                        // errorT is shared by ref with searchKey and extraitMatru, so text they
                        // left there also skips every comparison and the S1 handling. Reaching
                        // this block also implies the reader was closed, because a parse failure
                        // sets errorT.
                        if ((errorT == null) || (errorT == ""))
                        {
                            // we check whether the ipd is the same
                            string ip0 = "";
                            // Same S4 entry-4 check against ipC as in findAndroid.
                            if ((S4 != null) && (S4 != ""))
                            {
                                ip0 = getArgument(S4, 4);
                                if ((ipC != "") && (ip0 != ipC))
                                    mustSetIP = true;
                            }
                            else if (ipC != "")
                            {
                                mustSetIP = true;
                            }

                            // we check whether the MAC is the same
                            string mac0 = getArgument(S5, 1);
                            if (mac != "")
                            if (mac != mac0) mustSetIP = true;

                            // we check whether the ipd is the same
                            string ipLocal0 = getArgument(S5, 3);
                            if (ipLocal != "")
                            if (ipLocal0 != ipLocal)
                                mustSetIP = true;

                            // we check whether the freeSpace is the same
                            string freeSpace0 = getArgument(S5, 2);
                            if (freeSpace != "")
                            if (freeSpace != freeSpace0)
                                mustSetIP = true;

                            // we check whether vars0 is the same
                            freeSpace0 = getArgument(S5, 5);
                            if (vars0 != "")
                            if (vars0 != freeSpace0)
                                mustSetIP = true;

                            // we check whether vars1 is the same
                            freeSpace0 = getArgument(S5, 6);
                            if (vars1 != "")
                            if (vars1 != freeSpace0)
                                mustSetIP = true;

                            // we check whether vars2 is the same
                            freeSpace0 = getArgument(S5, 7);
                            if (vars2 != "")
                            if (vars2 != freeSpace0)
                                mustSetIP = true;


                            // we check whether we change the scheduleLevel or not
                            if ((lastScheduleName != null) && (lastScheduleName != ""))
                            {
                                if (lastScheduleName != scheduleLevel)
                                {
                                    scheduleLevel = lastScheduleName;
                                }
                            }
                            else
                            {
                                // we put the scheduleLevel into S1
                                myQuery = "UPDATE Computers SET [S1]=?";
                                // counterID is concatenated, and S1 is bound as Char 255.
                                string myQuery2 = "" + myQuery + " WHERE (([counterID])=" + myID + ");";
                                selectCommand = new OleDbCommand(myQuery2);
                                selectCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = scheduleLevel;
                                selectCommand.Connection = myConnection;
                                selectCommand.ExecuteNonQuery();
                                selectCommand.Dispose();
                            }
                        }

                    }
                    else//It is not in the database !!
                    {
                        myReader.Close();

                        // we check wether we have too many android devices
                        int amount = 0;

                        // Same cross-company count over types 2, 4 and 5 as in findAndroid.
                        myQuery = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                        try
                        {
                            selectCommand = new OleDbCommand(myQuery);
                            selectCommand.Connection = myConnection;
                            amount = (int)selectCommand.ExecuteScalar();
                        }
                        catch (Exception e)
                        {
                            errorT = " findDevice error getting number of device in Computers " + e.Message;
                        }
                        if (amount >= maximumDevices)
                        {
                            errorT = " findDevice error inserting Device: too many android devices! (" + amount + "/" + maximumDevices + ") var=" + var1 + " var2=" + var2 + " var3=" + var3;
                        }
                        else
                        {
                            mustSetIP = true;

                            // we add it to the database

                            myQuery = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (?, ?,?,'" + type + "','" + myCompanyID + "');";
                            selectCommand = new OleDbCommand(myQuery);
                            selectCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = (name);
                            selectCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = (machineCode);
                            selectCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = (scheduleLevel);
                            try
                            {
                                selectCommand.Connection = myConnection;
                                selectCommand.ExecuteNonQuery(); // we do the insert

                                // we read the ID

                                string myQuery2 = "Select @@Identity"; // last identity
                                // The identity read reuses this command on the same connection, so
                                // it returns the counterID of the row just inserted.
                                selectCommand.CommandText = myQuery2;
                                myID = (int)selectCommand.ExecuteScalar();
                                selectCommand.Dispose();
                            }
                            catch (Exception e)
                            {
                                errorT = " findDevice error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorT = "findDevice " + e.Message; //an error
            }
            finally
            {

                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return myID.ToString();
        }





        /// <summary>
        /// Loads into t the Computers row whose counterID equals id and whose machineCode equals
        /// machineCode, and returns its PCName. Both keys must match, so a correct id with another
        /// machineCode is reported as not found. It returns "" when no row matches, on error, or
        /// when PCName is NULL.
        /// </summary>
        public string findPlayerPC(int id, string machineCode, ref QuaviZo.sources.TVToolsResponseComputersEVW t, ref string errorT)
        {

            if (typeDB == 1)//SQLCE
            {
                return findPlayerPCCE(id, machineCode, ref t, ref errorT);

            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return findPlayerPCSQL(id, machineCode, ref t, ref errorT);

            }//SQL usual

            string myName = "";

            OleDbConnection myConnection = null;

            if (ok != 1)
            {
                return myName;
            }

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    //we query the database first to check if the device name (PC name) 
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=?));";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    selectCommand.Connection = myConnection;
                    // CloseConnection closes the connection together with the reader, so finally
                    // finds it already closed.
                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        // t is replaced by a fresh object only when a row exists. When no row
                        // matches, the caller's t is left as it was.
                        t = new QuaviZo.sources.TVToolsResponseComputersEVW();

                        // Columns are read by position 0 to 16, so this depends on the Computers
                        // column order. A NULL column leaves that field as the constructor set it.
                        // A column whose type differs makes GetInt32 or GetString throw, and the
                        // message lands in errorT.
                        if (!myReader.IsDBNull(0)) t.counterID = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) { t.PCName = myReader.GetString(1); myName = t.PCName; }
                        if (!myReader.IsDBNull(2)) t.machineCode = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) t.type = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) t.company_ID = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) t.Description = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) t.MaintenanceType = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) t.MaintenanceLogin = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) t.MaintenancePassword = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) t.MaintenanceName = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) t.S1 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) t.S2 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12)) t.S3 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13)) t.S4 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14)) t.S5 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) t.S6 = myReader.GetString(15);
                        if (!myReader.IsDBNull(16)) t.level = myReader.GetInt32(16);

                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database1";
                    }
                    myReader.Close();

                }
            }
            catch (Exception e)
            {
                errorT = (e.Message);
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return myName;
        }


        /// <summary>
        /// Renames Computers row id and moves it to myCompanyID. The stored name is the part of
        /// nameComplet before the first '¤'. Example: "Hall¤x" stores "Hall", and a string without
        /// '¤' is stored whole. The returned string stays "", so errorT carries the outcome. A null
        /// nameComplet throws before the try is reached.
        /// </summary>
        public string updatePlayerPC(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            if (typeDB == 1)//SQLCE
            {
                return updatePlayerPCCE(id, machineCode, nameComplet, myCompanyID, ref errorT);

            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return updatePlayerPCSQL(id, machineCode, nameComplet, myCompanyID, ref errorT);

            }//SQL usual

            string myName = "";

            OleDbConnection myConnection = null;

            if (ok != 1)
            {
                return myName;
            }

            string name;
            int pos = nameComplet.IndexOf('¤');
            if (pos != -1)
                name = nameComplet.Substring(0, pos);
            else
                name = nameComplet;

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    // we update the device name (PC name)

                    string myQuery = "UPDATE Computers SET PCName=? WHERE ((Computers.counterID)=" + id + ");";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    // The name is bound as a parameter, while id is concatenated.
                    selectCommand.Parameters.AddWithValue("@PCName", name);
                    selectCommand.Connection = myConnection;
                    selectCommand.ExecuteNonQuery();
                    selectCommand.Dispose();


                    // we update the company ID
                    myQuery = "UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");";
                    selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Connection = myConnection;
                    selectCommand.ExecuteNonQuery();
                    selectCommand.Dispose();


                }
            }
            catch (Exception e)
            {
                errorT = (e.Message);
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return myName;
        }


        /*
            get the options in the database
        */
        public bool chargeOptions(ref string errorT)
        {
            // Reads the first mainOptions row into bufSX and bufVX and sets the ok field to 1,
            // which the other OleDb methods require. The local ok shadows that field and is the
            // return value, true only when a row was read. With no row, the field is left as it
            // was.
            if (typeDB == 1)//SQLCE
            {
                return chargeOptionsCE(ref errorT);
            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return chargeOptionsSQL(ref errorT);
            }//SQL usual

            bool ok = false;
            OleDbConnection myConnection = null;

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    string myQuery = "SELECT * FROM mainOptions;";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Connection = myConnection;

                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    int numberOfColumns = myReader.FieldCount;

                    if (myReader.Read())
                    {
                        // Column names are built from j + 1: with optionsNumber 3, bufSX1 to
                        // bufSX3 and bufVX1 to bufVX3 fill indexes 0 to 2. A missing column makes
                        // the name indexer throw, which is caught below, leaving the result false
                        // and the arrays partly filled.
                        for (int j = 0; j < optionsNumber;j++)
                        {
                            string option = "bufSX" + (j+1);
                            // A NULL column comes back as DBNull rather than null, so it passes
                            // this test and stores DBNull's ToString text, which is "".
                            if (myReader[option] != null)
                                bufSX[j] = myReader[option].ToString();

                            option = "bufVX" + (j + 1);
                            if (myReader[option] != null)
                            {
                                string num= myReader[option].ToString();
                                bufVX[j] = myIntParse(num);
                            }
                        }
                        // The field is set only after every option column has been read without an
                        // exception.
                        this.ok = 1;
                        ok = true;
                    }
                    myReader.Close();
                }
            }
            catch (Exception e)
            {
                errorT = (e.Message);
            }
            finally
            {

                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }
            return ok;
        }





        /// <summary>
        /// Appends company num to id1, master1 and name1, then, depth first, every company whose
        /// master chain leads back to it. The input lists are parallel, so index i describes one
        /// company. Example: ids [1,2,3] with masters [0,1,2] and num 0 append 1, then 2, then 3.
        /// With a single company, only that one is appended.
        /// </summary>
        public void getCompaniesList1(ref List<int> id1, ref List<int> master1, ref List<string> name1, int num, List<int> id, List<int> master, List<string> name)
        {

            id1.Add(id[num]);
            master1.Add(master[num]);
            name1.Add(name[num]);

            if (id.Count > 1)
            {
                for (int i = 0; i < id.Count; i++)
                {
                    // The i != num test keeps a company that names itself as master from recursing
                    // into itself.
                    if ((i != num) && (master[i] == id[num]))
                    {
                        getCompaniesList1(ref id1, ref master1, ref name1, i, id, master, name);

                    }
                }
            }

        }


        /*
          returns the companies linked to companyID (else myself)
        */
        public QuaviZo.sources.TVToolsResponseGetCompaniesEVW getCompaniesListEVW(int companyID, ref string errorT)
        {
            // Returns companyID together with its descendants, or every company when companyID has
            // master 0. retu.error is "error" when the options are not loaded, "cannot find master
            // company" when companyID is absent, or else an exception message.
            if (typeDB == 1)//SQLCE
            {
                return getCompaniesListEVWCE(companyID, ref errorT);

            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                return getCompaniesListEVWSQL(companyID, ref errorT);

            }//SQL usual

            QuaviZo.sources.TVToolsResponseGetCompaniesEVW retu = new QuaviZo.sources.TVToolsResponseGetCompaniesEVW();

            List<int> id = new List<int>(); //ID of the company, number of the device, etc.
            List<int> master = new List<int>(); //Master of the company
            List<string> name = new List<string>(); //name of the device

            OleDbConnection myConnection = null;

            if(ok!=1)
            {
                retu.error="error";
                return retu ;
            }

            

            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    // Rows are ordered by Name, so the full list comes back sorted by name and the
                    // recursion visits children in name order.
                    string myQuery = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                    selectCommand.Connection = myConnection;

                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);


                    while (myReader.Read())
                    {
                        id.Add(myIntParse(myReader["companyID"].ToString()));
                        master.Add(myIntParse(myReader["master_companyID"].ToString()));
                        name.Add(myReader["Name"].ToString());
                    }
                    myReader.Close();

                    int i = 0;
                    for (; i < id.Count; i++)
                    {
                        if (id[i] == companyID)
                        {
                            // A master of 0 marks a top-level company, and it receives the
                            // complete lists, including companies in other trees. Example:
                            // companyID 1 with master 0 returns all rows read.
                            if (master[i] == 0)
                            {
                                retu.id = id;
                                retu.master = master;
                                retu.name = name;
                                break;
                            }

                            // Passing the response's lists by ref makes getCompaniesList1 append
                            // straight into them.
                            getCompaniesList1(ref retu.id, ref retu.master, ref retu.name, i, id, master, name);
                            break;

                        }
                    }
                    // Both breaks leave i below id.Count, so only an unmatched companyID gets here
                    // with i equal to the count.
                    if (i >= id.Count) retu.error = "cannot find master company";

                }
            }
            catch (Exception e)
            {
                retu.error = (e.Message);

            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return retu;
        }









        /*
             COMMANDS 
                1: add a company !master_companyID!name!password    -->ok:companyID or error:....
                2: update a company companyID!master_companyID!name!password 
                3: delete a company companyID
                4: deletes a device given his ID or a list of IDs separated by commas. ex: 1,3,24,25
                5: get password given the company
                6. remove all android devices (companyID=0)
                7: delete one or a list of customers
                8: check if device is inserted in the database
           */
        public string sendCommandDatabase(string mes, ref string errorT)
        {
            // Parses mes as a command number, a '!' and a payload, runs one change or lookup on
            // Companies, Computers or Customers, and returns a result string. An unknown number,
            // or a '!' that is missing or first, returns "". Errors inside a command go to errorT
            // and leave retu as it was set up to that point.
            if (typeDB == 1)//SQLCE
            {
                return sendCommandDatabaseCE(mes, ref errorT);

            }//SQLCE
            else if (typeDB == 2)//SQL usual
            {
                    return sendCommandDatabaseSQL(mes, ref errorT);

            }//SQL usual

            string retu="";
            string id;
            int command = 0;
            OleDbConnection myConnection = null;

            if (ok != 1)
            {
                return retu;
            }
            try
            {
                //create a database variable to connect
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();//open the data base

                    // A '!' at position 0 would give an empty command number, so position 0 and a
                    // missing '!' both skip every command. Example: "3!12" gives command 3 with
                    // payload "12".
                    int pos = mes.IndexOf('!');
                    if ((pos != -1) && (pos != 0))
                    {
                        id = mes.Substring(0, pos);
                        mes = mes.Substring(pos + 1);
                        command = myIntParse(id);

                        switch (command)
                        {
                            case 1: //add a company
                                try
                                {

                                    // Payload format is master!name!password. Example:
                                    // "1!0!Shop!pw" inserts Shop with password pw under master 0
                                    // and returns "ok:" plus the new companyID. The password is
                                    // everything after the second '!', so it may itself contain
                                    // '!'. A missing '!' makes IndexOf return -1, Substring
                                    // throws, and the message goes to errorT.
                                    pos = mes.IndexOf('!');
                                    id = mes.Substring(0, pos);
                                    mes = mes.Substring(pos + 1);

                                    int masterID = myIntParse(id);

                                    pos = mes.IndexOf('!');
                                    string name = mes.Substring(0, pos);
                                    string password = mes.Substring(pos + 1);


                                    // Name and password are bound in that order for the two ?
                                    // marks. The master ID is concatenated as a quoted literal.
                                    string myQuery = "INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (?, ?,'" + masterID + "');";
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Connection = myConnection;
                                    selectCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = (name);
                                    selectCommand.Parameters.Add("@password", OleDbType.Char, 50).Value = (password);

                                    selectCommand.Connection = myConnection;
                                    selectCommand.ExecuteNonQuery(); // we do the insert

                                    // we read the ID

                                    string myQuery2 = "Select @@Identity"; // last identity
                                    selectCommand.CommandText = myQuery2;
                                    // @@Identity is read on the same connection, right after the
                                    // insert, to get the new companyID.
                                    int lastID = (int)selectCommand.ExecuteScalar();
                                    selectCommand.Dispose();

                                    retu = "ok:" + lastID;
                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;

                            case 2: // update a company
                                try
                                {
                                    // Payload format is companyID!name!password, and no master ID
                                    // is read or changed.
                                    pos = mes.IndexOf('!');
                                    id = mes.Substring(0, pos);
                                    mes = mes.Substring(pos + 1);

                                    int companyID = myIntParse(id);

                                    pos = mes.IndexOf('!');
                                    string name = mes.Substring(0, pos);
                                    string password = mes.Substring(pos + 1);

                                    string myQuery = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + companyID + ");";
                                    // retu holds the query text before execution, so if the update
                                    // throws, that text is returned alongside errorT.
                                    retu = myQuery;
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Parameters.AddWithValue("@Name", name);
                                    selectCommand.Parameters.AddWithValue("@password", password);
                                    selectCommand.Connection = myConnection;
                                    selectCommand.ExecuteNonQuery(); // we do the update
                                    selectCommand.Dispose();

                                    retu = "ok myQuery:" + myQuery  + " name:" + name + " password:" + password;

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }

                                break;

                            case 3: // delete a company
                                try
                                {
                                    // Only the Companies row is deleted; Computers rows carrying
                                    // that company_ID are not touched here.
                                    int iid = myIntParse(mes);
                                    string myQuery = "DELETE * FROM Companies WHERE ((Companies.companyID)=" + iid + ");";
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Connection = myConnection;
                                    selectCommand.ExecuteNonQuery(); // we do the delete
                                    selectCommand.Dispose();
                                    retu = "ok";

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;

                            case 4: // delete a device
                                try
                                {
                                    // A payload with a comma is split into IDs, with one DELETE
                                    // each. Example: "1,3,24" deletes 1, 3 and 24, and "1,3,"
                                    // stops after 3 because the remainder becomes "". A failure
                                    // stops the loop at that ID, while earlier deletes stay done.
                                    int pos2 = mes.IndexOf(',');
                                    if (pos2 != -1)
                                    {
                                        while ((mes != null) && (mes != ""))
                                        {
                                            pos2 = mes.IndexOf(',');
                                            string iid;
                                            if (pos2 == -1)
                                            {
                                                iid = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                iid = mes.Substring(0, pos2);
                                                mes = mes.Substring(pos2 + 1);
                                            }
                                            int iiid = myIntParse(iid);
                                            string myQuery = "DELETE * FROM Computers WHERE ((Computers.counterID)=" + iiid + ");";
                                            OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                            selectCommand.Connection = myConnection;
                                            selectCommand.ExecuteNonQuery(); // we do the delete
                                            selectCommand.Dispose();
                                        }

                                    }
                                    else
                                    {
                                        // Without a comma, the whole payload is taken as one
                                        // counterID.
                                        int iid = myIntParse(mes);
                                        string myQuery = "DELETE * FROM Computers WHERE ((Computers.counterID)=" + iid + ");";
                                        OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                        selectCommand.Connection = myConnection;
                                        selectCommand.ExecuteNonQuery(); // we do the delete
                                        selectCommand.Dispose();
                                    }

                                    retu = "ok";

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;

                            case 5: // gets the password
                                try
                                {
                                    int iid = myIntParse(mes);

                                    string myQuery = "SELECT * FROM Companies WHERE (Companies.companyID)=" + iid + ";";
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Connection = myConnection;

                                    // CloseConnection ties the connection to this reader, which is
                                    // fine because each call runs only one command.
                                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);

                                    if (myReader.Read())
                                    {
                                        // The reply is prefixed "com:5!", and the not-found reply
                                        // carries the same prefix plus an error text.
                                        retu = "com:5!" + myReader["password"].ToString();

                                    }
                                    else
                                    {
                                        retu = "com:5!error:id not found in database (" + myQuery + ")";
                                    }

                                    myReader.Close();
                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;

                            case 6: // erase all android devices
                                try
                                {
                                    // The variable named type holds 0 and is matched against
                                    // company_ID, so every Computers row with company_ID 0 is
                                    // deleted, whatever its device type.
                                    int type = 0;

                                    string myQuery = "DELETE * FROM Computers WHERE ((Computers.company_ID)=" + type + ");";
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Connection = myConnection;
                                    selectCommand.ExecuteNonQuery(); // we do the delete
                                    selectCommand.Dispose();

                                    retu = "ok";

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;

                            case 7: // erase one or a list of customers
                                try
                                {
                                    // Same comma splitting as command 4, applied to Customers rows
                                    // matched on compteur.
                                    int pos2 = mes.IndexOf(',');
                                    if (pos2 != -1)
                                    {
                                        while ((mes != null) && (mes != ""))
                                        {
                                            pos2 = mes.IndexOf(',');
                                            string iid;
                                            if (pos2 == -1)
                                            {
                                                iid = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                iid = mes.Substring(0, pos2);
                                                mes = mes.Substring(pos2 + 1);
                                            }
                                            int iiid = myIntParse(iid);
                                            string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + iiid + ");";
                                            OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                            selectCommand.Connection = myConnection;
                                            selectCommand.ExecuteNonQuery(); // we do the delete
                                            selectCommand.Dispose();
                                        }

                                    }
                                    else
                                    {
                                        int iid = myIntParse(mes);
                                        string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + iid + ");";
                                        OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                        selectCommand.Connection = myConnection;
                                        selectCommand.ExecuteNonQuery(); // we do the delete
                                        selectCommand.Dispose();
                                    }

                                    retu = "ok";

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;




                            case 8: // check if the device is in the database
                                try
                                {
                                    // Search if this player is already in the database:
                                    string myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=?;";
                                    OleDbCommand selectCommand = new OleDbCommand(myQuery);
                                    selectCommand.Parameters.AddWithValue("@PCName", mes);
                                    selectCommand.Connection = myConnection;
                                    OleDbDataReader myReader = selectCommand.ExecuteReader(CommandBehavior.CloseConnection);

                                    if (myReader.Read())
                                    {

                                        retu = "com:8!found";
                                    }
                                    else
                                    {
                                        retu = "com:8!not found";
                                    }
                                    myReader.Close();

                                }
                                catch (Exception e)
                                {
                                    errorT = ( e.Message);
                                }
                                break;



                        }

                    }



                }
            }
            catch (Exception e)
            {
                errorT = ( e.Message);
            }
            finally
            {

                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }

            return retu;
        }




    }
}

/*
 * Turns the values of a control tree into an XML string and back. Both directions first flatten
 * the tree below root with ExtractControls and then match controls by Name. SaveFormState writes a
 * controls element with one control element per supported control, carrying name, type and value
 * attributes; a ListBox instead gets one value child per selected index. LoadFormState indexes
 * those elements by name and restores a control only when the saved element of that name also
 * carries the same type. Numbers and booleans go through the invariant culture both ways, so a
 * state saved under one locale reads back under another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MineRia.Dialogs
{
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    public static class FormSettingsManager
    {
        public static string SaveFormState ( Control root )
        {
            List<Control> controls = new List<Control> ( );
            ExtractControls ( controls, root );

            StringWriter sw = new StringWriter ( );
            // The writer takes the StringWriter's UTF-16 encoding, so the declaration says utf-16,
            // which LoadXml accepts when reading the string back.
            XmlTextWriter xtw = new XmlTextWriter ( sw );

            xtw.WriteStartDocument ( );
            xtw.WriteStartElement ( "controls" );
            foreach ( Control control in controls )
            {
                // The type must match exactly: a control of a class derived from a listed type is
                // skipped, and unlisted types such as labels write nothing.
                if ( control.GetType ( ) == typeof ( TextBox ) )
                {
                    TextBox txtControl = (TextBox) control;

                    // A text box named txtUser holding abc becomes <control name="txtUser"
                    // type="TextBox" value="abc" />, and the writer escapes quotes and angle
                    // brackets in the value.
                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", txtControl.Name );
                    xtw.WriteAttributeString ( "type", "TextBox" );
                    xtw.WriteAttributeString ( "value", txtControl.Text );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( CheckBox ) )
                {
                    CheckBox chkControl = (CheckBox) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", chkControl.Name );
                    xtw.WriteAttributeString ( "type", "CheckBox" );
                    // Boolean text is "True" or "False", which Convert.ToBoolean accepts on load.
                    xtw.WriteAttributeString ( "value", chkControl.Checked.ToString ( CultureInfo.InvariantCulture ) );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( RadioButton ) )
                {
                    RadioButton rbControl = (RadioButton) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", rbControl.Name );
                    xtw.WriteAttributeString ( "type", "RadioButton" );
                    xtw.WriteAttributeString ( "value", rbControl.Checked.ToString ( CultureInfo.InvariantCulture ) );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( NumericUpDown ) )
                {
                    NumericUpDown nudControl = (NumericUpDown) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", nudControl.Name );
                    xtw.WriteAttributeString ( "type", "NumericUpDown" );
                    // A value of 2.5 is written as "2.5" even where the local decimal separator is
                    // a comma.
                    xtw.WriteAttributeString ( "value", nudControl.Value.ToString ( CultureInfo.InvariantCulture ) );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( DomainUpDown ) )
                {
                    DomainUpDown dudControl = (DomainUpDown) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", dudControl.Name );
                    xtw.WriteAttributeString ( "type", "DomainUpDown" );
                    // The selected index is stored, not the item text, so restoring it assumes the
                    // same item list; no selection gives -1.
                    xtw.WriteAttributeString ( "value", dudControl.SelectedIndex.ToString ( CultureInfo.InvariantCulture ) );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( ComboBox ) )
                {
                    ComboBox cbControl = (ComboBox) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", cbControl.Name );
                    xtw.WriteAttributeString ( "type", "ComboBox" );
                    xtw.WriteAttributeString ( "value", cbControl.SelectedIndex.ToString ( CultureInfo.InvariantCulture ) );
                    xtw.WriteEndElement ( );
                }
                else if ( control.GetType ( ) == typeof ( ListBox ) )
                {
                    ListBox lbControl = (ListBox) control;

                    xtw.WriteStartElement ( "control" );
                    xtw.WriteAttributeString ( "name", lbControl.Name );
                    xtw.WriteAttributeString ( "type", "ListBox" );

                    // Each selected row gives one value child: rows 0 and 3 give two children with
                    // index 0 and 3, and no selection leaves the control element empty.
                    foreach ( int index in lbControl.SelectedIndices )
                    {
                        xtw.WriteStartElement ( "value" );
                        xtw.WriteAttributeString ( "index", index.ToString ( CultureInfo.InvariantCulture ) );
                        xtw.WriteEndElement ( );
                    }

                    xtw.WriteEndElement ( );
                }
            }
            xtw.WriteEndElement ( );
            xtw.WriteEndDocument ( );

            xtw.Flush ( );
            // Closing the XmlTextWriter also closes the StringWriter, but its buffer stays
            // readable through ToString.
            xtw.Close ( );

            return sw.ToString ( );
        }

        /// <summary>
        /// Collects every descendant of root depth-first, with parents before their children; root
        /// itself is not added. The Contains check keeps each control once, at the cost of a linear
        /// search per control.
        /// </summary>
        private static void ExtractControls ( List<Control> controls, Control root )
        {
            foreach ( Control c in root.Controls )
            {
                if ( !controls.Contains ( c ) )
                {
                    controls.Add ( c );

                    // Recurses into containers such as panels and group boxes so that nested
                    // inputs are included.
                    if ( c.Controls.Count > 0 ) ExtractControls ( controls, c );
                }
            }
        }

        public static void LoadFormState ( Control root, string state )
        {
            List<Control> controls = new List<Control> ( );
            ExtractControls ( controls, root );

            XmlDocument xd = new XmlDocument ( );
            // With no resolver, a DOCTYPE or external entity in the state string is not fetched
            // from disk or network.
            xd.XmlResolver = null;
            xd.LoadXml ( state );

            // Finds control elements at any depth, not only directly under the root element.
            XmlNodeList xnl = xd.GetElementsByTagName ( "control" );
            Dictionary<string, XmlNode> controlsNodes = new Dictionary<string, XmlNode> ( );
            foreach ( XmlNode node in xnl )
            {
                // Names must be present and unique. A repeated name makes Add throw, and so does a
                // missing name attribute. This loop sits outside the per-control try, so either
                // one stops the whole load before any control changes.
                controlsNodes.Add ( node.Attributes [ "name" ].Value, node );
            }

            foreach ( Control control in controls )
            {
                // Each control is restored in its own try, so a bad entry only leaves that control
                // unchanged and the rest still load. A bad entry can be unparsable text, a number
                // outside a NumericUpDown's range or an index past a list's end.
                try
                {
                    if ( control.GetType ( ) == typeof ( TextBox ) )
                    {
                        TextBox tbControl = (TextBox) control;

                        // The type check leaves a control alone when the saved element of that
                        // name came from a different kind of control.
                        if ( controlsNodes.ContainsKey ( tbControl.Name ) && controlsNodes [ tbControl.Name ].Attributes [ "type" ].Value == "TextBox" )
                        {
                            tbControl.Text = controlsNodes [ tbControl.Name ].Attributes [ "value" ].Value;
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( CheckBox ) )
                    {
                        CheckBox chkControl = (CheckBox) control;

                        if ( controlsNodes.ContainsKey ( chkControl.Name ) && controlsNodes [ chkControl.Name ].Attributes [ "type" ].Value == "CheckBox" )
                        {
                            chkControl.Checked = Convert.ToBoolean ( controlsNodes [ chkControl.Name ].Attributes [ "value" ].Value, CultureInfo.InvariantCulture );
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( RadioButton ) )
                    {
                        RadioButton rbControl = (RadioButton) control;

                        if ( controlsNodes.ContainsKey ( rbControl.Name ) && controlsNodes [ rbControl.Name ].Attributes [ "type" ].Value == "RadioButton" )
                        {
                            // Checking one radio button clears its AutoCheck siblings in the same
                            // container, so within a group the last true value in tree order wins.
                            rbControl.Checked = Convert.ToBoolean ( controlsNodes [ rbControl.Name ].Attributes [ "value" ].Value, CultureInfo.InvariantCulture );
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( NumericUpDown ) )
                    {
                        NumericUpDown nudControl = (NumericUpDown) control;

                        if ( controlsNodes.ContainsKey ( nudControl.Name ) && controlsNodes [ nudControl.Name ].Attributes [ "type" ].Value == "NumericUpDown" )
                        {
                            // NumericUpDown.Value throws outside Minimum..Maximum; the catch below
                            // then keeps the old value.
                            nudControl.Value = Convert.ToDecimal ( controlsNodes [ nudControl.Name ].Attributes [ "value" ].Value, CultureInfo.InvariantCulture );
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( DomainUpDown ) )
                    {
                        DomainUpDown dudControl = (DomainUpDown) control;

                        if ( controlsNodes.ContainsKey ( dudControl.Name ) && controlsNodes [ dudControl.Name ].Attributes [ "type" ].Value == "DomainUpDown" )
                        {
                            dudControl.SelectedIndex = Convert.ToInt32 ( controlsNodes [ dudControl.Name ].Attributes [ "value" ].Value, CultureInfo.InvariantCulture );
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( ComboBox ) )
                    {
                        ComboBox cbControl = (ComboBox) control;

                        if ( controlsNodes.ContainsKey ( cbControl.Name ) && controlsNodes [ cbControl.Name ].Attributes [ "type" ].Value == "ComboBox" )
                        {
                            cbControl.SelectedIndex = Convert.ToInt32 ( controlsNodes [ cbControl.Name ].Attributes [ "value" ].Value, CultureInfo.InvariantCulture );
                        }
                    }
                    else if ( control.GetType ( ) == typeof ( ListBox ) )
                    {
                        ListBox lbControl = (ListBox) control;

                        if ( controlsNodes.ContainsKey ( lbControl.Name ) && controlsNodes [ control.Name ].Attributes [ "type" ].Value == "ListBox" )
                        {
                            // The list is cleared first so only the saved rows end up selected. If
                            // an index is out of range, Add throws midway and the rows added
                            // before it stay selected.
                            lbControl.SelectedIndices.Clear ( );

                            XmlNode listNode = controlsNodes [ lbControl.Name ];
                            foreach ( XmlNode node in listNode.ChildNodes )
                            {
                                // Only value children count; other child nodes are skipped.
                                if ( node.Name == "value" )
                                {
                                    lbControl.SelectedIndices.Add ( Convert.ToInt32 ( node.Attributes [ "index" ].Value, CultureInfo.InvariantCulture ) );
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}

/*
 * Represents one DVD track as a row in a remote-control list and turns remote keys on that row
 * into play or configure requests. The display text is built once in the constructor and rebuilt
 * whenever the main or episode flag changes. Paint draws one line in the Normal state; in any
 * other state it draws two lines, the text plus a row holding the single configure button. Paint
 * and HandleKey share optionSelected, which tracks whether the text or the button has focus.
 * PlayDvdTrack and ConfigureDvdTrack carry the config and track index out to listeners.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using InterfacesCrm;
using PreferencesCrm;
using RemoteWidgets;
using SourcesCrm;
using PlayerCrm;
using DiagnosticsCrm;
using DvdNavigatorCrm;

namespace CmPlayerTenFoot
{
    class DvdTrackItem : IFileListItem, IRemoteListItem
    {
        /// <summary>
        /// One no-wrap, no-clip, top-left format shared by every instance, set up once in the
        /// static constructor.
        /// </summary>
        static private StringFormat textFormat;
        private IRemoteListSupport support;
        private MovieConfig config;
        private int trackIndex;
        private string text;
        private List<ItemButton> buttons = new List<ItemButton>(1);

        /// <summary>
        /// Which part of the expanded row has focus; FileName means the track text. Paint and the
        /// configure action both return it to FileName.
        /// </summary>
        private OptionSelected optionSelected = OptionSelected.FileName;

        private bool isMainTrack;
        private bool isEpisodeTrack;

        public event MovieTrackEvent ConfigureDvdTrack;
        public event MovieTrackEvent PlayDvdTrack;

        /// <summary>
        /// BuildText runs before anything else and indexes config.Tracks at once, so trackIndex
        /// must already be a valid index into that list.
        /// </summary>
        public DvdTrackItem( MovieConfig config, int trackIndex, IRemoteListSupport support )
        {
            this.config  = config;
            this.trackIndex = trackIndex;
            this.support = support;
            BuildText();
            buttons.Add(new ItemButton(ItemButtonType.Button, Properties.Resources.Configure, OptionSelected.ConfigureButton));
        }

        static DvdTrackItem()
        {
            textFormat = new StringFormat( StringFormatFlags.NoWrap | StringFormatFlags.NoClip );
            textFormat.Alignment = StringAlignment.Near;
            textFormat.LineAlignment = StringAlignment.Near;
        }

        /// <summary>
        /// Returns the built display text, which holds no file path.
        /// </summary>
        public string FullPath
        {
            get
            {
                return text;
            }
        }

        public MovieConfig DvdConfig
        {
            get
            {
                return config;
            }
        }

        public int TrackIndex
        {
            get
            {
                return trackIndex;
            }
        }

        /// <summary>
        /// Each setter rebuilds the text; if both flags are true, the main-track label wins because
        /// BuildText checks it first.
        /// </summary>
        public bool IsMainTrack
        {
            get
            {
                return isMainTrack;
            }
            set
            {
                isMainTrack = value;
                BuildText();
            }
        }

        public bool IsEpisodeTrack
        {
            get
            {
                return isEpisodeTrack;
            }
            set
            {
                isEpisodeTrack = value;
                BuildText();
            }
        }

        /// <summary>
        /// Uses two layouts, chosen by whether config.FilePath names an existing directory: an
        /// optional label, the track and its duration, or else the program and the track.
        /// </summary>
        private void BuildText()
        {
            if (Directory.Exists(config.FilePath))
            {
                if (isMainTrack)
                {
                    text = Properties.Resources.Main_Track + " - ";
                }
                else if (isEpisodeTrack)
                {
                    text = Properties.Resources.Episode_Track + " - ";
                }
                else
                {
                    text = string.Empty;
                }

                // Relies on the track's string conversion for its name.
                text += config.Tracks[trackIndex];

                int secondsDuration = config.Tracks[trackIndex].Duration;

                // At one hour or more the hours are shown, so 3725 seconds becomes 1:02:05; below
                // that, 125 seconds becomes 2:05.
                if(secondsDuration >= 3600)
                {
                    text += string.Format(" ({0}:{1:d2}:{2:d2})", secondsDuration / 3600, (secondsDuration % 3600) / 60, (secondsDuration % 60));
                }
                else
                {
                    text += string.Format(" ({0}:{1:d2})", secondsDuration / 60, (secondsDuration % 60));
                }
            }
            else
            {
                // This layout ignores the main and episode flags and shows no duration.
                text = string.Format("{0} - {1}", config.Tracks[trackIndex].Program, config.Tracks[trackIndex]);
            }
        }

        /// <summary>
        /// Any state other than Normal needs a second line for the button row drawn by Paint.
        /// </summary>
        public int RequiredLines(RemoteState state)
        {
            if (state == RemoteState.Normal)
            {
                return 1;
            }

            return 2;
        }

        public void Paint(Graphics g, Rectangle bounds, RemoteState state, bool backgroundAlreadyFilled)
        {
            Font f = support.Font;

            Brush brushBackground, brushText;
            support.RemoteColors.GetStateColors(state, out brushBackground, out brushText);

            if (!backgroundAlreadyFilled)
            {
                g.FillRectangle(brushBackground, bounds);
            }

            if (state != RemoteState.Normal)
            {
                // Expanded rows draw the text highlighted when it has focus, and plain when the
                // button has it.
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);

                Brush brushDrillBackground, brushDrillText;
                support.RemoteColors.GetStateColors(RemoteState.Selected, out brushDrillBackground, out brushDrillText);

                if (optionSelected == OptionSelected.FileName)
                {
                    RemoteControl.DrawSingleLine(text, g, f, bounds, brushDrillText, brushDrillBackground, textFormat);
                }
                else
                {
                    RemoteControl.DrawSingleLine(text, g, f, bounds, brushText, textFormat);
                }

                ItemButton.DrawButtonLine(g, bounds, f, buttons, optionSelected, brushText, brushDrillText, brushDrillBackground);
            }
            else
            {
                RemoteControl.DrawSingleLine(text, g, f, bounds, brushText, textFormat);

                // Returning to FileName here means that the next time the row expands, focus
                // starts on the text rather than the button.
                optionSelected = OptionSelected.FileName;
            }
        }

        public void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled)
            {
                return;
            }

            // Button navigation keys are handled before Enter, so they only move optionSelected
            // and ask for a repaint.
            if (ItemButton.TryHandleButtonKey(keyArgs.Key, buttons, ref optionSelected))
            {
                keyArgs.InvalidateRequired = true;
                keyArgs.Handled = true;

                return;
            }

            // Enter acts on whichever part has focus.
            if (keyArgs.Key == RemoteKey.Enter)
            {
                switch (optionSelected)
                {
                    case OptionSelected.FileName:
                        HandleSelect();
                        keyArgs.Handled = true;
                        break;

                    case OptionSelected.ConfigureButton:
                        // Raised without a null check, so a handler must be attached before Enter
                        // reaches the configure button. The selection then goes back to the name.
                        ConfigureDvdTrack(this, new MovieTrackArgs(config, trackIndex));
                        optionSelected = OptionSelected.FileName;
                        keyArgs.Handled = true;
                        break;

                    // Left unhandled, so the key passes on; this item only ever adds a configure
                    // button.
                    case OptionSelected.DeleteButton:
                        break;
                }
            }
            else if (keyArgs.Key == RemoteKey.Play || keyArgs.Key == RemoteKey.FastForward)
            {
                HandleSelect();
                keyArgs.Handled = true;
            }
        }

        private void HandleSelect()
        {
            // Raised without a null check, so a PlayDvdTrack handler must be attached before
            // Enter, Play or FastForward is handled.
            PlayDvdTrack(this, new MovieTrackArgs(config, trackIndex));
        }
    }
}

/*
 * Keeps four live views (channels, spin kick, centre of gravity, angular momentum) that always
 * hold only the latest force-plate sample. Assigning Model registers the object as a data listener
 * on the model's force-plate manager. Each arriving sample is turned into fresh views outside the
 * lock, then swapped in under SyncRoot before DataUpdated fires. Motion plate specifications are
 * read from settings once at construction. Dispose detaches from the model.
 */
using System;
using System.Collections.Generic;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Data.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;

namespace TelnoRen.Model.DataComputation.DataViews
{
	public class LiveFPDataView : IFPDataListener, IDisposable
	{
		private IHardwareDataModel m_Model;
		/// <summary>
		/// Holds the same four view objects as the public properties, so Clear can reset them in
		/// one loop.
		/// </summary>
		private List<FPDataView> m_Views = null;
		private MotionPlateVersion _liveMPSpecs = null;

		public event Action<LiveFPDataView> DataUpdated;

		public LiveFPDataView(IHardwareDataModel model)
		{
			this.Model = model;

			m_Views = new List<FPDataView>();

			Channels = ChannelsView.CreateEmpty();
			SpinKick = SpinKickView.CreateEmpty();
			CentreOfGravity = CentreOfGravityView.CreateEmpty();
			AngularMomentum = AngularMomentumView.CreateEmpty();

			m_Views.AddRange(new FPDataView[] {Channels,SpinKick,CentreOfGravity,AngularMomentum});
			// Read only once, so later changes to the motion plate version setting do not reach
			// this object.
			_liveMPSpecs = MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion);
		}

		public ChannelsView Channels { get; private set; }
		public SpinKickView SpinKick { get; private set; }
		public CentreOfGravityView CentreOfGravity { get; private set; }
		public AngularMomentumView AngularMomentum { get; private set; }
        public object SyncRoot = new object();

		public IHardwareDataModel Model
		{
			get { return m_Model; }
			// Unregisters from the previous model before registering with the new one, so samples
			// arrive from at most one model; null just detaches.
			set
			{
				if (m_Model != null)
					m_Model.Managers.ForcePlate.RemoveDataListener(this);
				m_Model = value;
				if (m_Model != null)
					m_Model.Managers.ForcePlate.AddDataListener(this);
			}
		}

		public void ForcePlateDataArrived(IForcePlateData data, bool IsLinks)
		{
			var chanView = ChannelsView.Create(data);
			var copView = CentreOfGravityView.Create(_liveMPSpecs,data,this.Model.Managers.PressurePad.CurrentStance,IsLinks);
			var amView = AngularMomentumView.Create(_liveMPSpecs,data, IsLinks);
			var spKView = SpinKickView.Create(_liveMPSpecs, data, null, IsLinks);
            lock(SyncRoot)
            {
                // Clearing before appending leaves each view with only this sample; Clear takes
                // SyncRoot again, which Monitor allows on the same thread.
                Clear();
                Channels.Append(chanView);
                SpinKick.Append(spKView);
                CentreOfGravity.Append(copView);
                AngularMomentum.Append(amView);
                // Raised while still holding SyncRoot, so handlers see all four views from the
                // same sample; other threads locking SyncRoot wait until handlers return.
                if (DataUpdated != null) DataUpdated(this);
            }

		}

		#region IDisposable Members

		public void Dispose()
		{
			this.Model = null;
			if (m_Views != null)
			{
				m_Views.Clear();
				m_Views = null;
			}

		}

		#endregion



		public void Clear()
		{
            lock (SyncRoot)
            {
                foreach(var view in m_Views)
                    view.Clear();
            }
		}
	}

	public interface ILiveFPDataViewListener
	{
		void COGViewUpdated(CentreOfGravityView data);
		void AMViewUpdated(AngularMomentumView data);
		void SKViewUpdated(SpinKickView data);
		void CViewUpdated(ChannelsView data);
	}
}

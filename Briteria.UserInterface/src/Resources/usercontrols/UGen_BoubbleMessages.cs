using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Briteria.Resources.UserControls;
using Briteria.WS.Proxy;

using Briteria.WS.ProtocolDataUnits;
using Briteria.WS.ApplicationDataUnits;

using Briteria.UIEntities;
using Briteria.Utils;
using Briteria.DataLogic;

using  ProtocolDataUnits=Briteria.WS.ProtocolDataUnits;
using Android.Graphics;
using Android.Net;
using Android.Graphics.Drawables;

namespace Briteria.UserInterface.Resources.usercontrols
{
	public class Boubble
	{
		 public bool me;
						public string message;
						public string imagepath;
						public string sender;
						public string date;
						public bool read;

						public Boubble()
						{
						}


						public void setBoubble(
							bool _me,
							 string _message,
							 string _imagePath,
							 string _sender,
							 string _date,
							 bool? _read
							)
						{
							me = _me;
							message = _message;
							imagepath = _imagePath;
							sender = _sender;
							date = _date;
							read = (_read.HasValue) && _read.Value;
							
						}
	}

	public class UGen_BoubbleMessage: BaseAdapter<Boubble>
		{


						
				
				private  LinearLayout wrapper;
				private Context _Context;
				private int totalMessages;

				public void add(Boubble bb) 
				{
					Messages.Add(bb);
				}
				private List<Boubble> Messages = new List<Boubble>();
				public UGen_BoubbleMessage(Context ctx, List<Boubble> items,int _totalMessages)
				{
					_Context = ctx;
					Messages = new List<Boubble>();	
					Messages.AddRange(items);
					totalMessages = _totalMessages;
				}
			
				
				
				public override int Count {
					get { return Messages.Count(); }
				}
			
				public Boubble getItem(int index)
				{
					 return Messages[index];



				}
			
				public override View GetView (int position, View convertView, ViewGroup parent)
				{
					View row = convertView;
					Boubble bb = getItem (position);
					
				 	row = (( LayoutInflater)_Context.GetSystemService(Context.LayoutInflaterService)).Inflate (bb.me  ? Resource.Layout.rowbuble : Resource.Layout.rowbuble2, parent,false);
					

					TextView account_text,account_username,account_date;
					ImageView account_avatar;
					if(bb.me)
					{
						account_text = (TextView)row.FindViewById (Resource.Id.account_text);
						account_username = (TextView)row.FindViewById (Resource.Id.account_username);
						account_date = (TextView)row.FindViewById (Resource.Id.account_date);
						account_avatar = (ImageView)row.FindViewById (Resource.Id.account_avatar);
					}
					else
					{
						account_text = (TextView)row.FindViewById (Resource.Id.account_text2);
						account_username = (TextView)row.FindViewById (Resource.Id.account_username2);
						account_date = (TextView)row.FindViewById (Resource.Id.account_date2);
						account_avatar = (ImageView)row.FindViewById (Resource.Id.account_avatar2);
					}

					

					if (account_date != null) 
						account_date.SetText (bb.date, TextView.BufferType.Normal);
					

					if(account_text!=null)
						account_text.SetText(bb.message,TextView.BufferType.Normal);
					


					if (account_avatar != null) 
					{
						if(!string.IsNullOrEmpty(bb.imagepath))
							account_avatar.SetImageURI(Android.Net.Uri.Parse(bb.imagepath));
						else
						account_avatar.SetImageResource(Resource.Drawable.profilephoto);
					}
					
					if(account_username!=null)
						account_username.SetText(bb.sender,TextView.BufferType.Normal);

					if(!bb.read && account_text != null)
					{
							account_text.SetTypeface (null, TypefaceStyle.Bold);
							account_date.SetTypeface (null, TypefaceStyle.Bold);
							account_username.SetTypeface (null, TypefaceStyle.Bold);
							account_text.SetTextColor (Color.Black);
					}
					else
					{
						account_text.SetTypeface (null, TypefaceStyle.Normal);
							account_date.SetTypeface (null, TypefaceStyle.Normal);
							account_username.SetTypeface (null, TypefaceStyle.Normal);
							account_text.SetTextColor (Color.Black);
					}

				return row;
				}
			
				public override Boubble this[int position] {
					get { return Messages[position]; }
				}
			
				public  
				
				Bitmap decodeToBitmap(byte[] decodedByte) {
					return  BitmapFactory.DecodeByteArray(decodedByte, 0, decodedByte.Length);
				}
			
				public override long GetItemId (int position)
				{
					return 1;
				}

				internal void add (List<Boubble> msges )
				 {
					if(Messages!=null)
						Messages.AddRange(msges);

					NotifyDataSetChanged ();
				}

				internal void addTop (List<Boubble> msges )
				 {
					if(Messages!=null)
						Messages.InsertRange(0,msges);

					NotifyDataSetChanged ();
				}

			


	}
}

namespace QuavoTo
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Cryptography;
	using UnityEngine;
	using Facebook.Unity;
	using Newtonsoft.Json;
    using MsgPack.Serialization;
    using MsgPack;

	public class ApiManager : SingletonMonoBehaviour<ApiManager>
	{
		private string adId = "";
		public enum TimeStampType
		{
			LOGIN,
			TICKET_CONSUMED,
			LOCAL_PURCHASE,
			REMOTE_PURCHASE
		}

		public void Awake()
		{
			if (this != SingletonMonoBehaviour<ApiManager>.Instance)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
			Init();
		}
		public void Init()
		{
			adId = "";
#if UNITY_ANDROID
			Application.RequestAdvertisingIdentifierAsync(
                (advertisingId, trackingEnabled, errorMsg) =>
                {
					if(trackingEnabled){
						adId = advertisingId;
					}
                }
            );
#endif
		}

        public void SendRequest(IList<MessagePackObject> request, Action<MessagePackObject> cbSuccess = null, Action cbFailed = null, Dictionary<string, string> headers = null)
        {
            var network = SingletonMonoBehaviour<NetworkManager>.Instance;
			if(!network.IsAuthed)
			{
				if(cbFailed != null)
				{
					cbFailed();
				}
				return;
			}
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }
			if (!string.IsNullOrEmpty(adId))
			{
				headers["X-adid"] = adId;
			}
			if (AnalyticsHelper.IsPickable())
            {
				headers["X-analytics"] = "1";
				AnalyticsHelper.SyncStart();
				var analyticsData = AnalyticsHelper.PickData();
				var analyticsTable = new MessagePackObjectDictionary();
				analyticsTable.Add(new MessagePackObject("id"), new MessagePackObject("011002"));
				analyticsTable.Add(new MessagePackObject("json"), new MessagePackObject(analyticsData));
				request.Add(new MessagePackObject(analyticsTable));
			}
            var body = new MessagePackObject(request);
            var server = System.Environment.GetEnvironmentVariable("QUAVOTO_SERVER");
            var api = string.IsNullOrEmpty(server) ? "https://game-api.example/api" : server + "/api";
            network.RequestMsgPack(
                api,
                body,
                headers,
                response =>
                {
					if(headers.ContainsKey("X-analytics"))
					{
						AnalyticsHelper.Unpack(response);
						AnalyticsHelper.SyncEnd();
					}
					if(!string.IsNullOrEmpty(adId)){
						adId = "";
					}
				    if(cbSuccess != null)
				    {
					    cbSuccess(response);
				    }
			    },
			    () =>
			    {
					if(headers.ContainsKey("X-analytics"))
					{
						AnalyticsHelper.SyncEnd();
					}
				    if(cbFailed != null)
				    {
					    cbFailed();
				    }
			    }
            );
        }

        public void RequestDramaResource(int dramaId, string packageName, List<String> hashList, Action cbSuccess = null, Action cbFailed = null)
        {
            var header = new Dictionary<string, string>();
            header["X-ignoreError"] = "1";
            var req = new DramaResourceRequest();
            req.drama_id = dramaId;
            req.package_name = packageName;
            req.hash_list = hashList;
            var packed = req.packed;

            SendRequest(
                packed,
                res =>
                {
                    var responseData = DramaResourceResponse.Unpack(res);
                    SingletonMonoBehaviour<MasterDataManager>.Instance.DramaResourceResponseData = responseData;

                    if (cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if (cbFailed != null)
                    {
                        cbFailed();
                    }
                },
                header
            );
        }

        public void RequestArchivedManifest(int drama_id, int serial, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new ArchivedManifestRequest();
            request.drama_id = drama_id;
            request.serial = serial;

            SendRequest(request.packed, 
                res =>
                {
                    ArchivedManifestResponse.Unpack(res);
                    
                    if (cbSuccess != null) cbSuccess();
                },
                () =>
                {
                    if (cbFailed != null) cbFailed();
                });
        }
        
		/// <summary>
		/// ドラマシナリオの開始を通知（アイテム取得もあるのでローカルプロダクトも更新する）
		/// </summary>
		/// <param name="dramaId">ドラマID</param>
		/// <param name="episodeId">エピソードID</param>
		/// <param name="chapterId">チャプターID</param>
		/// <param name="saveSlot">セーブスロット</param>
		/// <param name="cbSuccess">成功時コールバック</param>
		/// <param name="cbFailed">失敗時コールバック</param>
		public void RequestEpisodeStart(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
		{
            var header = new Dictionary<string, string>(); 
			header["X-appVersion"] = DeviceUtil.GetAppVersion();
			header["X-osType"] = DeviceUtil.GetOSType();
            header["X-referrer"] = DeviceUtil.GetReferrer();
			header["X-versionCheck"] = "1";
            header["X-packagename"] = DeviceUtil.GetPackageName();
			var req = new EpisodeStartRequest();
			req.DramaId = dramaId;
			req.EpisodeId = episodeId;
			req.ChapterId = chapterId;
			req.SaveSlot = saveSlot;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
                    LocalProductsResponse.Unpack(res);
                    UserStatusResponse.Unpack(res);
					SingletonMonoBehaviour<GameManager>.Instance.ResponseSaveData(res);
					SingletonMonoBehaviour<UserDataManager>.Instance.ResponseEpisodeSchedule(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
				header
			);
		}   

		public void RequestProductPage(int drama_id, Action cbSuccess = null, Action cbFailed = null)
		{
			var req = new ProductPageRequest();
			req.drama_id = drama_id;
			var packed = req.packed;

			SendRequest(
				packed, 
				res =>
				{
					
					var responseData = ProductPageResponse.Unpack(res);
					
					SingletonMonoBehaviour<MasterDataManager>.Instance.SetDramaMasterData(responseData.drama);
        			

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}


        public void RequestUserStatus(Action cbSuccess = null, Action cbFailed = null)
        {
            var api_id_list = new List<string>();
            api_id_list.Add("050001");
            var req = new SimpleApiRequest();
            req.ApiIdList = api_id_list;
            var packed = req.packed;
            
            SendRequest(
                packed, 
                res => 
                {
                    // 結果の取得はレスポンスから
                    UserStatusResponse.Unpack(res);

                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );
        }

        public void RequestVideoBonus(Action cbSuccess = null, Action cbFailed = null)
        {
			var request = new VideoBonusRequest();
			SendRequest(
				request.packed,
				res =>
				{
					foreach (var kv in res.AsDictionary())
					{
						var apiId = kv.Key.AsString();
						var apiRes = kv.Value;
						if(string.Equals("050018", apiId))
						{
							var isBonusIssued = apiRes.AsBoolean();
							if (isBonusIssued)
							{
								if(SingletonMonoBehaviour<GameManager>.Instance != null && !SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
								{
									UserStatusResponse.Unpack(res);
								}	
								else
								{
									UserStatusResponse.Unpack(res);
								}
							}
						}
					}
					
					if(cbSuccess != null)
					{
                        cbSuccess();
					}
				},
				() =>
				{
					if (cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

        public void RequestTicketRefill(Action cbSuccess = null, Action cbFailed = null)
        {
			var request = new RefillAssetRequest();
			SendRequest(
                request.packed,
				res =>
				{
					foreach (var kv in res.AsDictionary())
					{
						var apiId = kv.Key.AsString();
						var apiRes = kv.Value;
						if (string.Equals("050011", apiId))
						{
							var isBonusIssued = apiRes.AsBoolean();
							if (isBonusIssued)
							{
								if(SingletonMonoBehaviour<GameManager>.Instance != null && !SingletonMonoBehaviour<GameManager>.Instance.IsInGame)
								{
									UserStatusResponse.Unpack(res);
								}	
								else
								{
									UserStatusResponse.Unpack(res);
								}
								SingletonMonoBehaviour<UserDataManager>.Instance.ActivateTicketRefillTimer();
							}
						}
					}

					if(cbSuccess != null)
					{
                        cbSuccess();
					}
				},
				() =>
				{
					if (cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestUserStoryRestart(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
		{
            var header = new Dictionary<string, string>();
			var req = new UserStoryRestartRequest();
			req.DramaId = dramaId;
			req.EpisodeId = episodeId;
			req.ChapterId = chapterId;
			req.SaveSlot = saveSlot;
			var packed = req.packed;
			
			SendRequest(
				packed,
				res =>
				{
					UserStatusResponse.Unpack(res);
					SingletonMonoBehaviour<GameManager>.Instance.ResponseSaveData(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
				,header
			);
		}

		public void RequestUserStoryOpen(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
		{
			var header = new Dictionary<string, string>();
			header["X-appVersion"] = DeviceUtil.GetAppVersion();
			header["X-osType"] = DeviceUtil.GetOSType();
			header["X-versionCheck"] = "1";
			var req = new UserStoryOpenRequest();
			req.DramaId = dramaId;
			req.EpisodeId = episodeId;
			req.ChapterId = chapterId;
			req.SaveSlot = saveSlot;
			var packed = req.packed;
			
			SendRequest(
				packed,
				res =>
				{
					UserStatusResponse.Unpack(res);
					SingletonMonoBehaviour<UserDataManager>.Instance.ActivateTicketRefillTimer();
					SingletonMonoBehaviour<GameManager>.Instance.ResponseSaveData(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
				header
			);
		}

        public void RequestDebugPackageList(Action<List<String>> cbSuccess = null, Action cbFailed = null) {
            var api_id_list = new List<string>();
            api_id_list.Add("012004");
            var req = new SimpleApiRequest();
            req.ApiIdList = api_id_list;
            var packed = req.packed;
            
            SendRequest(
                packed, 
                res => {
                    foreach (var kv in res.AsDictionary())
                    {
                        string api_id = kv.Key.AsString();
                        var api_res = kv.Value;
                        
                        if(string.Equals("012004", api_id))
                        {
                            var packageList = api_res.AsList().Select(i => i.AsString()).ToList();
                            if (cbSuccess != null)
                            {
                                cbSuccess(packageList);
                            }
                        }
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );
        }
        
		public void RequestDummyUserStoryOpen(int dramaId, int episodeId, int chapterId, int saveSlot, Action cbSuccess = null, Action cbFailed = null)
		{
			var header = new Dictionary<string, string>();
			var req = new UserDebugStoryOpenRequest();
			req.DramaId = dramaId;
			req.EpisodeId = episodeId;
			req.ChapterId = chapterId;
			req.SaveSlot = saveSlot;
			var packed = req.packed;
			
			SendRequest(
				packed,
				res =>
				{
					UserStatusResponse.Unpack(res);
					SingletonMonoBehaviour<GameManager>.Instance.ResponseSaveData(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
				header
			);
		}

		public void RequestStoryEnd(UserSaveData saveData, Action cbSuccess = null, Action cbFailed = null)
		{
            var header = new Dictionary<string, string>();
			var req = new UserStoryEndRequest();
			req.SaveData = saveData;
			var packed = req.packed;
			
			SendRequest(
                packed,
                res =>
                {
                    UserStoryEndResponse.Unpack(res);
                    UserStatusResponse.Unpack(res);
                    if (SingletonMonoBehaviour<UserDataManager>.Instance.HasEpisodeBonus())
                    {
                        SingletonMonoBehaviour<UserDataManager>.Instance.AnnounceEpisodeBonus(cbSuccess);
                    }
                    else 
                    {
                        if (cbSuccess != null)
                        {
                            cbSuccess();
                        }
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                },
                header
            );
		}

		public void RequestSaveUserData(UserSaveData saveData, UserDramaSaveData dramaSaveData, Action cbSuccess = null, Action cbFailed = null)
		{
			if((saveData != null && saveData.IsDirty) || (dramaSaveData != null && dramaSaveData.IsDirty))
			{
				var header = new Dictionary<string, string>();
                header["X-ignoreError"] = "1";
				var req = new UserStorySaveRequest();
				req.SaveData = saveData;
				req.DramaSaveData = dramaSaveData;
				var packed = req.packed;

				SendRequest(
					packed,
					res =>
					{
						
						var localSaveData = SingletonMonoBehaviour<GameManager>.Instance.LoadedSaveData;
						var localDramaSaveData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaSaveData;
						if (localSaveData != null)
						{
							 localSaveData.IsDirty = false;
						}
						if (localDramaSaveData != null)
						{
							localDramaSaveData.IsDirty = false;
						}

						if(cbSuccess != null)
						{
							cbSuccess();
						}
					},
					() =>
					{
						if(cbFailed != null)
						{
							cbFailed();
						}
					},
					header
				);
			}
			else
			{
				if(cbSuccess != null)
				{
					cbSuccess();
				}
			}
            
		}

		/// <summary>
		/// 選択肢パラメータを送る
		/// </summary>
		/// <param name="request">DTO</param>
		/// <param name="cbSuccess">成功コールバック</param>
		/// <param name="cbFailed">失敗コールバック</param>
		public void RequestUserChoice(UserChoiceRequest request, Action cbSuccess = null, Action cbFailed = null)
		{
            if (EditorInteractManager.IsInEditorMode()) {
			    return;
            }
            
            var header = new Dictionary<string, string>();
            header["X-ignoreError"] = "1";
			SendRequest(
				request.packed,
				res =>
				{
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
				header
			);
		}

        public void RequestSurvey(SurveyRequest request, Action cbSuccess = null, Action cbFailed = null)
        {
            SendRequest(
                request.packed,
                res =>
                {
                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );
        }
	
		public void RequestErrorReport(string request, string response, Action cbSuccess = null, Action<string> cbFailed = null)
		{
            var headers = new Dictionary<string, string>()
            {
                { "X-ignoreError", "1"},
                { "X-report", "1"}
            };
			var req = new ErrorReportRequest() { ApiRequest = request, ApiResponse = response };
            var data = req.packed;
            SendRequest(
                data,
                res => {},
                () => {},
                headers
            );
		}

        public void RequestStackTraceReport(string condition, string type, string trace, Action cbSuccess = null, Action<string> cbFailed = null)
        {
            var headers = new Dictionary<string, string>()
            {
                { "X-ignoreError", "1"},
                { "X-report", "1"}
            };
            var req = new StackTraceReportRequest() { Condition = condition, Type = type, StackTrace = trace };
            var data = req.packed;
            SendRequest(
                data,
                res => {},
                () => {},
                headers
            );
        }
		public void RequestUpdateEmail(string email, Action cbSuccess = null, Action<string> cbFailed = null)
		{
            var headers = new Dictionary<string, string>();
            headers["X-ignoreError"] = "1";
			var req = new UpdateEmailRequest();
			req.email = email;
			var packed = req.packed;

			SendRequest(
				packed,
				res => 
				{
					// ターゲット
					SingletonMonoBehaviour<UserDataManager>.Instance.ResponseUserStatusRequest(res.AsDictionary()[ "050001" ]);
					var response = res.AsDictionary()[ "050012" ].AsList();

					if(cbSuccess != null)
					{
						if( response[0].AsBoolean() == true ){
							cbSuccess();
						}
					}
					if(cbFailed != null)
					{
						if( response[0].AsBoolean() != true ){
							cbFailed( response[1].AsString() );
						}
					}
				},
				() => 
				{
					if(cbFailed != null)
					{
						cbFailed("Update fail. Please try again later or check your connection.");
					}
				},
				headers
			);
		}

        public void RequestLogin(Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
            headers["X-appVersion"] = DeviceUtil.GetAppVersion();
            headers["X-osType"] = DeviceUtil.GetOSType();
            headers["X-versionCheck"] = "1";
            headers["X-countryCode"] = DeviceUtil.GetLocalCountryCode();
            headers["X-deviceName"] = DeviceUtil.GetDeviceName();
            headers["X-referrer"] = DeviceUtil.GetReferrer();
            headers["X-appType"] = DeviceUtil.GetAppType();
            headers["X-packagename"] = DeviceUtil.GetPackageName();
            var request = new LoginRequest();
            SendRequest(
                request.packed,
                res =>
                {
                    LoginResponse.Unpack(res);
                    SingletonMonoBehaviour<UserDataManager>.Instance.ResponseMiniGameStatus(res);

                    var response = ShopProductResponse.Unpack(res);
                    SingletonMonoBehaviour<MasterDataManager>.Instance.ShopProductResponseData = response;
                    SingletonMonoBehaviour<PurchaseManager>.Instance.InitializePurchasing();
					SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.LastLoginAt = TimeUtil.SecondsSinceEpoch;
					SingletonMonoBehaviour<UserDataManager>.Instance.UserLocal.IsPlayed = false;
					SingletonMonoBehaviour<UserDataManager>.Instance.SaveUserLocalData();

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if (cbFailed != null)
					{
						cbFailed();
					}
				},
                headers
			);
		}

		public void RequestUserStoryReset(UserSaveData saveData, Action cbSuccess = null, Action cbFailed = null)
		{
			var req = new UserStoryResetRequest();
			req.SaveData = saveData;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
					UserStoryResetResponse.Unpack(res);
					SingletonMonoBehaviour<GameManager>.Instance.DeleteBackupData(saveData.DramaId, saveData.EpisodeId, saveData.SaveSlot);
					SingletonMonoBehaviour<GameManager>.Instance.DeleteSaveData(saveData.DramaId, saveData.EpisodeId, saveData.SaveSlot);
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestDramaSearch(string keyword, Action cbSuccess = null, Action cbFailed = null)
		{
			// キーワードリクエスト
			var req = new DramaSearchRequest();
			req.keyword = keyword;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
					SingletonMonoBehaviour<MasterDataManager>.Instance.DramaSearchResponseData = DramaSearchResponse.Unpack(res);
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestLanguageSelect(int language_id ,Action cbSuccess = null, Action cbFailed = null)
		{
            var headers = new Dictionary<string, string>();
            headers["X-appType"] = DeviceUtil.GetAppType();


			var req = new LanguageSelectRequest();
			req.language_id = language_id;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
                    UserStatusResponse.Unpack(res);

					foreach (var kv in res.AsDictionary())
					{
						string api_id = kv.Key.AsString();
						var api_res = kv.Value;

						if(string.Equals("070002", api_id))
						{
							SingletonMonoBehaviour<MasterDataManager>.Instance.ResponseI18NList(api_res);
						}
					}

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
                headers
			);
		}

		public void RequestShopProduct(Action cbSuccess = null, Action cbFailed = null)
		{
			var request = new ShopProductRequest();

			SendRequest(
				request.packed,
				res =>
				{
					var response = ShopProductResponse.Unpack(res);
					SingletonMonoBehaviour<MasterDataManager>.Instance.ShopProductResponseData = response;
					SingletonMonoBehaviour<PurchaseManager>.Instance.InitializePurchasing();
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

        public void RequestExchangeAsset(ExchangeProductMasterData data, Action cbSuccess = null, Action cbFailed = null)
        {
            var request = new ExchangeAssetRequest();
            request.asset_id = data.AssetId;
            request.asset_num = data.AssetNum;
            request.exchange_asset_group_id = data.ExchangeAssetGroupId;
            request.exchange_asset_num = data.ExchangeAssetNum;

            SendRequest(
                request.packed,
                res =>
                {
                    UserStatusResponse.Unpack(res);

                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );
        }

		public void RequestStoreUrl(Action<string> cbSuccess = null, Action cbFailed = null)
		{
			var request = new StoreUrlRequest();

			SendRequest(
				request.packed,
				res =>
				{
					var response = StoreUrlResponse.Unpack(res);

					if(cbSuccess != null)
					{
						cbSuccess(response.url);
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestDummyPurchase(ShopProductMasterData data, Action cbSuccess = null, Action cbFailed = null)
		{
			var request = new DummyPurchaseRequest();
			request.ShopProductId = data.ShopProductId;

			SendRequest(
				request.packed,
				res =>
				{
					UserStatusResponse.Unpack(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestPurchase(UnityEngine.Purchasing.Product product, Action cbSuccess = null, Action cbFailed = null)
		{
            var headers = new Dictionary<string, string>();
    		headers["X-appVersion"] = DeviceUtil.GetAppVersion();
    		headers["X-osType"] = DeviceUtil.GetOSType();
    		headers["X-versionCheck"] = "1";

			var request = new PurchaseAndroidRequest();
			request.product = product;

			SendRequest(
				request.packed,
				res =>
				{
					var response = AndroidPurchaseResponse.Unpack(res);
					foreach (var id in response)
					{
						SingletonMonoBehaviour<PurchaseManager>.Instance.CompleteReceipt(id);
					}
                    UserStatusResponse.Unpack(res);

					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				},
                headers
            );
		}

		public void RequestDebugInit(Action cbSuccess = null, Action cbFailed = null)
		{
			var api_id_list = new List<string>();
			api_id_list.Add("012001");
			var req = new SimpleApiRequest();
			req.ApiIdList = api_id_list;
			var packed = req.packed;

			SendRequest(
				packed, 
				res => 
				{
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestDebugAssetGrant(int assetId, int assetNum, Action cbSuccess = null, Action cbFailed = null)
		{
			var req = new DebugAssetGrantRequest();
			req.asset_id = assetId;
			req.asset_num = assetNum;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
					UserStatusResponse.Unpack(res);
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

		public void RequestDebugAssetInit(Action cbSuccess = null, Action cbFailed = null)
		{
			var api_id_list = new List<string>();
			api_id_list.Add("012002");
			api_id_list.Add("050001");
			var req = new SimpleApiRequest();
			req.ApiIdList = api_id_list;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
					UserStatusResponse.Unpack(res);
					if(cbSuccess != null)
					{
						cbSuccess();
					}
				},
				() =>
				{
					if(cbFailed != null)
					{
						cbFailed();
					}
				}
			);
		}

        public void RequestLanguageList(Action cbSuccess = null, Action cbFailed = null)
        {
            var headers = new Dictionary<string, string>();
          			headers["X-versionCheck"] = "1";
          			headers["X-appType"] = DeviceUtil.GetAppType();
                    headers["X-packagename"] = DeviceUtil.GetPackageName();
          			var req = new LanguageListRequest();
          			var packed = req.packed;
            SendRequest(
                packed, 
                res => 
                {
                    foreach( var kv in res.AsDictionary() )
                    {
                        string api_id = kv.Key.AsString();
                        var api_res = kv.Value;

                        if( string.Equals("070001", api_id))
                        {
                            SingletonMonoBehaviour<MasterDataManager>.Instance.ResponseLanguageList(api_res);
                        }
                    }

                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                },
                headers
            );
        }

        public void RequestI18nMaster(int languageId, Action cbSuccess = null, Action cbFailed = null)
        {
            var req = new I18nMasterRequest();
            req.LanguageId = languageId;
            var packed = req.packed;
            SendRequest(
                packed, 
                res => 
                {
                    foreach( var kv in res.AsDictionary() ){
                        string api_id = kv.Key.AsString();
                        var api_res = kv.Value;

                        if( string.Equals("070002", api_id))
                        {
                            SingletonMonoBehaviour<MasterDataManager>.Instance.ResponseI18NList(api_res);
                        }
                    }

                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );
        }

        public void RequestLocalProductList(int typeId, int userId, int dramaId, int episodeId, int chapterId, Action cbSuccess = null, Action cbFailed = null)
        {
            var req = new LocalProductsRequest();
            req.TypeID = typeId;
            req.UserID = userId;
            req.DramaID = dramaId;
            req.EpisodeID = episodeId;
            req.ChapterID = chapterId;
            var packed = req.packed;
            SendRequest(
                packed, 
                res => 
                {
                    LocalProductsResponse.Unpack(res);
                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }

            );
        }
        public void RequestMiniGameStart(Action<UserMinigameResult> cbSuccess = null, Action cbFailed = null)
        {
            SendRequest(new MiniGameStartRequest().packed, 
                        res => 
                        {
							UserStatusResponse.Unpack(res);
							var responseData = MiniGameStartResponse.Unpack(res);

							if(cbSuccess != null)
							{
								if (responseData != null)
								{
									cbSuccess(responseData);
								}
								else if (cbFailed != null)
								{
									cbFailed();
								}
							}
						},
						() =>
						{
							if(cbFailed != null)
							{
								cbFailed();
							}
						}
            );
        }

		public void RequestMiniGameAdBonus(Action<UserAdBonusResult> cbSuccess = null, Action cbFailed = null)
		{
            SendRequest(new MiniGameAdBonusRequest().packed, 
                        res => 
                        {
							UserStatusResponse.Unpack(res);
							var responseData = MiniGameAdBonusResponse.Unpack(res);

							if(cbSuccess != null)
							{
								if (responseData != null)
								{
									cbSuccess(responseData);
								}
								else if (cbFailed != null)
								{
									cbFailed();
								}
							}
						},
						() =>
						{
							if(cbFailed != null)
							{
								cbFailed();
							}
						}
            );
		}

        public void RequestLocalPurchase(LocalProductMasterData product, int productNum = 1, Action cbSuccess = null, Action cbFailed = null){
            var request = new LocalPurchaseRequest();
            request.Data = product;
            request.productNum = productNum;
            
            SendRequest(
                request.packed,
                res => 
                {
                    UserStatusResponse.Unpack(res);
                    LocalProductsResponse.Unpack(res);
                    if(cbSuccess != null)
                    {
                        cbSuccess();
                    }
                },
                () =>
                {
                    if(cbFailed != null)
                    {
                        cbFailed();
                    }
                }
            );

        }
        
        /// <summary>
		/// タイムスタンプの更新
        /// 最後に実行したものだけを送度格納
        /// </summary>
        public void UpdateTimeStamp(TimeStampType timeStampType, Action cbSuccess = null, Action cbFailed = null)
        {
                var request = new TimeStampRequest();
                request.LastLogin = TimeStampType.LOGIN == timeStampType;
                request.LastTicketConsumed = TimeStampType.TICKET_CONSUMED == timeStampType;
                request.LastLocalPurchase = TimeStampType.LOCAL_PURCHASE == timeStampType;
                request.LastRemotePurchase = TimeStampType.REMOTE_PURCHASE == timeStampType;

                SendRequest(
                        request.packed,
                        res => 
                        {
                                if(cbSuccess != null)
                                {
                                        cbSuccess();
                                }
                        },
                        () =>
                        {
                                if(cbFailed != null)
                                {
                                        cbFailed();
                                }
                        }
                );
		}

        /// <summary>
		/// Subscribe通知管理テーブルにリクエストを送る
        /// </summary>
		/// <param name="eventKey">Eventタイプ</param>
		/// <param name="userToken">ユーザートークン</param>
		/// <param name="remoteRegist">遠隔登録フラグ true | false</param>
		public void RequestSubscribeEvent( string eventKey, string userToken, bool remoteRegist = true, Action cbSuccess = null, Action cbFailed = null )
		{
			var req = new EventSubscribeRequest();
			req.key = eventKey;
			req.token = userToken;
			req.remoteRegist = remoteRegist;
			var packed = req.packed;

			SendRequest(
				packed,
				res =>
				{
                    if(cbSuccess != null)
                    {
                            cbSuccess();
                    }
				},
				() =>
				{
                    if(cbFailed != null)
                    {
                            cbFailed();
                    }
				}
			);
		}
    }
}

using SocketIO;

namespace Torteza.SocketIO{
    /** 소켓 접속 Url **/
    public static class SocketIOSettings {
        /// <summary>
        /// Connection targets: lobby uses port 3000, battle uses port 3001.
        /// </summary>
        public const int CONNECT_TYPE_LOBBY = 1;
        public const int CONNECT_TYPE_BATTLE = 2;

        public const string CONNECT_PATH_LOBBY = ":3000/system-multi/home/";
        public const string CONNECT_PATH_BATTLE = ":3001/system-multi/battle/";

        //소켓 에러 정의 데이터
        public const int SOCKET_ERR_CD_BAD_REQUEST = 400;
        /// <summary>
        /// Server error codes in the 1000 range; these values are not contiguous and must match the
        /// server exactly.
        /// </summary>
        public const int SOCKET_ERR_CD_FINISHED_BATTLE = 1002;
        public const int SOCKET_ERR_CD_SHORTAGE_HP = 1018;
        public const int SOCKET_ERR_CD_FAILURE_USER_CODE = 1028;
        public const int SOCKET_ERR_CD_FAILURE_ENTRY_BATTLE = 1029;
        public const int SOCKET_ERR_CD_BATTLE_EXPIRED = 1037;
        public const int SOCKET_ERR_CD_BATTLE_FULL_USER_CNT = 1023;
        public const int SOCKET_ERR_CD_UNRELEASED_STAGE = 1038;	// 스테이지가 열리지 않았습니다.

        /// <summary>
        /// Socket-layer error codes from 3000 upward.
        /// </summary>
        public const int SOCKET_ERR_CD_UNKNOWN = 3000;					//필드없음
        public const int SOCKET_ERR_CD_INVALID_PARAMETER = 3001;        //잘못된 파라미터
        public const int SOCKET_ERR_CD_LOGIN_FAILED = 3002;             //로그인 실패
        public const int SOCKET_ERR_CD_DISCONNECTED = 3003;		        //필드없음
        public const int SOCKET_ERR_CD_USER_CODE_LEADER_NOT_LOGIN = 3004;    //유저코드 리더가 로그인하지 않았음.
        public const int SOCKET_ERR_CD_API_REQUEST = 3005;              //API 요청 실패
        public const int SOCKET_ERR_CD_REDIS_REQUEST = 3006;            //Redis 요청 실패
        public const int SOCKET_ERR_CD_BATTLE_DATA_NOT_FOUND = 3007;    //해당 배틀 데이터 없음
        public const int SOCKET_ERR_CD_BATTLE_TIME_OUT = 3008;          //배틀타임 오버
        public const int SOCKET_ERR_CD_BATTLE_START_BOSS = 3009;        //배틀시작,보스
        public const int SOCKET_ERR_CD_USER_CODE_ALREADY_INPUTED = 3010;    //유저코드 이미 입력됨
        public const int SOCKET_ERR_CD_INPUT_FAILED_USER_CODE = 3011;        //입력실패 유저코드
        public const int SOCKET_ERR_CD_USER_CODE_LEADER_DISCONNECT = 3012;    //유저코드 리더 디스커넥트

        //소켓 CMD 정의
        public const string CONNECT_TYPE_CONNECTED = "connected";                               //커넥트 성공
        public const string CONNECT_TYPE_CHAT_STAMP = "chatStamp";                              //채팅 전용 방 통신
        public const string CONNECT_TYPE_MOVE_CHARA = "moveCharacter";                          //내 캐릭터의 위치 이동 이벤트
        public const string CONNECT_TYPE_HOME_GROUP_CHARA_LIST = "homeGroupCharacterList";  // 모든 홈 캐릭터의 위치 정보 리스트 
        public const string CONNECT_TYPE_ADD_CHARA = "addCharacter";                       //캐릭터 추가 이벤트
        public const string CONNECT_TYPE_DEL_CHARA = "delCharacter";                       //캐릭터 삭제 이벤트
        public const string CONNECT_TYPE_CHANGE_CHARA_STATUS = "changeCharacterStatus";    //캐릭터 상태정보 변경 이벤트
        public const string CONNECT_TYPE_CHANGE_HOME_GROUP = "changeHomeGroup";            //HomeGroup 변경 이벤트
        public const string CONNECT_TYPE_MATCHING_STATUS = "matchingStatus";               //매칭상태
        public const string CONNECT_TYPE_END_MATCHING_STATUS = "endMatchingStatusValue";   //매칭완료
        public const string CONNECT_TYPE_BATTLE_EXPIRED = "expiredBattle";                 //배틀소켓만료
        /// <summary>
        /// The battle entry request shares the name "login" with the login command.
        /// </summary>
        public const string CONNECT_TYPE_BATTLE_LOGIN = "login";                           // 배틀요청 (로그인과 동일, 명칭,,,)
        public const string CONNECT_TYPE_START_MATCHING = "startMatching";                 // 준비,초대코드 출력
        public const string CONNECT_TYPE_INPUT_USER_CODE = "inputUserCode";                // 초대코드 입력
        public const string CONNECT_TYPE_INPUTED_USER_CODE = "inputedUserCode";            // 초대코드 입력됨 (입력 성공)
        public const string CONNECT_TYPE_TO_MATCHING_ROOM = "toMatchingRoom";              // 매칭룸으로 이동 (하단 매칭 화면)
        public const string CONNECT_TYPE_TIME_OVER_MATCHING = "timeOverMatching";          // 매칭 타임 오버
        public const string CONNECT_TYPE_LEAVE_MATCHING_ROOM = "leaveMatchingRoom";        // 매칭방 나감 (취소)
        public const string CONNECT_TYPE_ADD_MATCHING_ROOM = "addMatchingRoom";        // 매칭방 참가자 증가
        public const string CONNECT_TYPE_DEL_MATCHING_ROOM = "delMatchingRoom";        // 매칭방 참가자 감소
        public const string CONNECT_TYPE_START_SEARCH_MATCHING_BATTLE = "startSearchMatchingBattle"; // 검색 배틀 시작 (수싸)
        public const string CONNECT_TYPE_TO_MATCHING_BATTLE = "toSearchMatchingBattle"; // 검색 배틀로 이동 (퀘스트씬)

        public const string CONNECT_TYPE_BATTLE_RETIRE = "retire";                          // 리타이어
        /// <summary>
        /// Same name the manager listens on for socket errors.
        /// </summary>
        public const string CONNECT_TYPE_ERROR = "error";                                   //커넥트 에러

        /** CUSTOM URL  **/
        private static string customLobbyUrl = string.Empty;
        private static string customBattleUrl = string.Empty;

        public static string GetUrl(string path){
            return "wss://" + AppConfig.GetAppDomain() + path + "?EIO=3&transport=websocket";
        }

        public static void SetCustomLobbyUrl(string url){
            customLobbyUrl = url;
        }

        public static void SetCustomBattleUrl(string url){
            customBattleUrl = url;
        }

        public static string GetLobbyUrl(){
            if (string.IsNullOrEmpty(customLobbyUrl)){
                return GetUrl(CONNECT_PATH_LOBBY);
            } else{
                return customLobbyUrl;
            }
        }

        public static string GetBattleUrl(){
            if (string.IsNullOrEmpty(customBattleUrl)){
                return GetUrl(CONNECT_PATH_BATTLE);
            } else{
                return customBattleUrl;
            }
        }
    }
}

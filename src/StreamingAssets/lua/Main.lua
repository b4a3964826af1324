-- The game's Lua entry: LuaManager runs this file from the lua bundle and calls Main.
-- The modules below are the ones the C# side calls; each logs what it receives.

local function module(name, functions)
    local m = {}
    for _, f in ipairs(functions) do
        m[f] = function(...)
            local args = table.pack(...)
            for i = 1, args.n do args[i] = tostring(args[i]) end
            print(name .. "." .. f .. "(" .. table.concat(args, ", ") .. ")")
        end
    end
    _G[name] = m
end

module("UpdateManager", { "ConnectUpdateCallBack", "ConnectUpdateTimeOut" })
module("ViewManager", { "ShowTip" })
module("Game", { "OnWeiXinResponse", "OnWeiXinProcessErr", "PlayReceivedChatData" })
module("WeiXin", { "OnShareCallBack" })

function Main()
    print("Lua Main: the game starts")
end

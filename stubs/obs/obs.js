// Stand-in for OBS Studio, which cannot run here: its scenes, sources (mute, volume), streaming
// and recording held in memory, served on 127.0.0.1 over the old websocket protocol (requests
// carry "request-type" and "message-id"; changes are pushed as "update-type" events) on one port
// and over obs-websocket protocol 5 on another. Every change is printed on stderr.
//
// Usage: node obs.js [OLD_PORT] [V5_PORT] [PASSWORD]   (defaults 4444, 4455, no password)
// A line "source NAME" on stdin adds an audio source, as adding one in OBS would.
const crypto = require('crypto');
const { WebSocketServer } = require('ws');

const [oldPort = 4444, v5Port = 4455, password = ''] = process.argv.slice(2);
const state = {
  scene: 'Scene',
  scenes: ['Scene', 'Live', 'Break'],
  sources: { Mic: { muted: false, volume: 1 }, Desktop: { muted: false, volume: 1 } },
  streaming: false,
  recording: false,
};
const say = (line) => process.stderr.write(`[obs] ${line}\n`);
const hash = (text) => crypto.createHash('sha256').update(text).digest('base64');
const salt = crypto.randomBytes(16).toString('base64');

function source(name) {
  if (!state.sources[name]) throw new Error(`No source ${name}`);
  return state.sources[name];
}

function setMute(name, muted) {
  source(name).muted = muted;
  say(`source ${name} muted ${muted}`);
}

function setVolume(name, volume) {
  source(name).volume = volume;
  say(`source ${name} volume ${volume.toFixed(2)}`);
}

function setScene(name) {
  if (!state.scenes.includes(name)) throw new Error(`No scene ${name}`);
  state.scene = name;
  say(`scene ${name}`);
}

function toggle(output) {
  state[output] = !state[output];
  say(`${output} ${state[output]}`);
  return state[output];
}

// The old protocol. Its clients send the subprotocol header without expecting it back.
const oldServer = new WebSocketServer({ host: '127.0.0.1', port: Number(oldPort), handleProtocols: () => false });
oldServer.on('connection', (socket) => {
  const challenge = crypto.randomBytes(16).toString('base64');
  let authenticated = password === '';
  const broadcast = (event) => oldServer.clients.forEach((client) => client.send(JSON.stringify(event)));
  socket.on('message', (data) => {
    const request = JSON.parse(data);
    const reply = (fields) => socket.send(JSON.stringify({ 'message-id': request['message-id'], status: 'ok', ...fields }));
    const type = request['request-type'];
    try {
      if (!authenticated && !['GetVersion', 'GetAuthRequired', 'Authenticate'].includes(type)) throw new Error('Not Authenticated');
      switch (type) {
        case 'GetVersion':
          return reply({ 'obs-websocket-version': '4.9.1', 'obs-studio-version': '27.2.4' });
        case 'GetAuthRequired':
          return reply(password === '' ? { authRequired: false } : { authRequired: true, challenge, salt });
        case 'Authenticate':
          if (request.auth !== hash(hash(password + salt) + challenge)) throw new Error('Authentication Failed.');
          authenticated = true;
          return reply({});
        case 'GetSourcesList':
          return reply({ sources: Object.keys(state.sources).map((name) => ({ name, type: 'input', typeId: 'audio' })) });
        case 'GetSceneList':
          return reply({ 'current-scene': state.scene, scenes: state.scenes.map((name) => ({ name, sources: [] })) });
        case 'GetVolume':
          return reply({ name: request.source, volume: source(request.source).volume, muted: source(request.source).muted });
        case 'SetMute':
          setMute(request.source, request.mute);
          reply({});
          return broadcast({ 'update-type': 'SourceMuteStateChanged', sourceName: request.source, muted: request.mute });
        case 'SetVolume':
          setVolume(request.source, request.volume);
          reply({});
          return broadcast({ 'update-type': 'SourceVolumeChanged', sourceName: request.source, volume: request.volume });
        case 'SetCurrentScene':
          setScene(request['scene-name']);
          reply({});
          return broadcast({ 'update-type': 'SwitchScenes', 'scene-name': state.scene });
        case 'StartStopRecording':
          reply({});
          return broadcast({ 'update-type': toggle('recording') ? 'RecordingStarted' : 'RecordingStopped' });
        case 'StartStopStreaming':
          reply({});
          return broadcast({ 'update-type': toggle('streaming') ? 'StreamingStarted' : 'StreamingStopped' });
        default:
          throw new Error(`Unknown request ${type}`);
      }
    } catch (error) {
      socket.send(JSON.stringify({ 'message-id': request['message-id'], status: 'error', error: error.message }));
    }
  });
});

// Protocol 5.
const v5Server = new WebSocketServer({ host: '127.0.0.1', port: Number(v5Port) });
const v5Requests = {
  GetRecordStatus: () => ({ outputActive: state.recording }),
  GetStreamStatus: () => ({ outputActive: state.streaming }),
  GetInputMute: (d) => ({ inputMuted: source(d.inputName).muted }),
  SetInputMute: (d) => setMute(d.inputName, d.inputMuted),
  SetInputVolume: (d) => setVolume(d.inputName, d.inputVolumeMul),
  SetCurrentProgramScene: (d) => setScene(d.sceneName),
  StartRecord: () => state.recording || toggle('recording'),
  StopRecord: () => state.recording && toggle('recording'),
  StartStream: () => state.streaming || toggle('streaming'),
  StopStream: () => state.streaming && toggle('streaming'),
  GetSceneList: () => ({ currentProgramSceneName: state.scene, scenes: state.scenes.map((sceneName, sceneIndex) => ({ sceneName, sceneIndex })) }),
  GetInputList: () => ({ inputs: Object.keys(state.sources).map((inputName) => ({ inputName, inputKind: 'audio' })) }),
};
v5Server.on('connection', (socket) => {
  const challenge = crypto.randomBytes(16).toString('base64');
  let identified = false;
  const send = (op, d) => socket.send(JSON.stringify({ op, d }));
  send(0, { obsWebSocketVersion: '5.0.1', rpcVersion: 1, ...(password === '' ? {} : { authentication: { challenge, salt } }) });
  socket.on('message', (data) => {
    const { op, d } = JSON.parse(data);
    if (op === 1) {
      if (password !== '' && d.authentication !== hash(hash(password + salt) + challenge)) return socket.close(4009, 'Authentication failed.');
      identified = true;
      return send(2, { negotiatedRpcVersion: 1 });
    }
    if (op !== 6 || !identified) return;
    const handler = v5Requests[d.requestType];
    let status = { result: true, code: 100 };
    let responseData;
    try {
      if (!handler) throw Object.assign(new Error(`Unknown request ${d.requestType}`), { code: 204 });
      const result = handler(d.requestData || {});
      responseData = typeof result === 'object' ? result : undefined;
    } catch (error) {
      status = { result: false, code: error.code || 600, comment: error.message };
    }
    send(7, { requestType: d.requestType, requestId: d.requestId, requestStatus: status, responseData });
  });
});

require('readline').createInterface({ input: process.stdin }).on('line', (line) => {
  const [command, name] = line.split(' ');
  if (command !== 'source' || !name) return;
  state.sources[name] = { muted: false, volume: 1 };
  say(`source ${name} created`);
  oldServer.clients.forEach((client) => client.send(JSON.stringify({ 'update-type': 'SourceCreated', sourceName: name, sourceType: 'input' })));
});

say(`old protocol on 127.0.0.1:${oldPort}, protocol 5 on 127.0.0.1:${v5Port}`);
